/*
 * Feeds AbstractStoryActorBehavior from the story actor component on the injected map entity, so
 * each abstract property reads straight from that component.
 */
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class StoryActorRuntimeBehavior : AbstractStoryActorBehavior
    {
        [InjectOptional] protected IMapEntity _mapEntity;

        private IStoryActorComponent _storyActor;

        /// <summary>
        /// Runs after injection. Without a map entity it does nothing and _storyActor stays null.
        /// Otherwise it subscribes to visibility changes and builds the visual with no fade and no
        /// effect.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            if (_mapEntity == null)
            {
                return;
            }

            _storyActor = _mapEntity.GetComponent<IStoryActorComponent>();
            _storyActor.OnVisibleChanged += OnStoryActorChanged;

            ReloadInstance();
            ReloadVisibility(AdventureSpecialEffectType.None, true);
        }

        /// <summary>
        /// Unsubscribes so the component no longer calls into a destroyed behaviour.
        /// </summary>
        public void OnDestroy()
        {
            if (_storyActor == null)
            {
                return;
            }

            _storyActor.OnVisibleChanged -= OnStoryActorChanged;
            _storyActor = null;
        }

        /// <summary>
        /// Swaps the source actor and rebuilds with an instant alpha. It adds no visibility handler
        /// of its own.
        /// </summary>
        public void SetStoryActor(IStoryActorComponent storyActor)
        {
            _storyActor = storyActor;
            ReloadInstance();
            ReloadVisibility(AdventureSpecialEffectType.None, true);
        }

        /// <summary>
        /// Every override reads _storyActor, so Initialize or SetStoryActor must have set it before
        /// any of these is used.
        /// </summary>
        protected override bool IsVisible => _storyActor.GetIsVisible();
        protected override StoryActorType Type => _storyActor.Type;
        protected override CommanderReference Wielder => _storyActor.Wielder;
        protected override TroopReference Troop => _storyActor.Troop;
        protected override StoryActorPrisonerType PrisonerType => _storyActor.PrisonerType;
        protected override StartingTeamType Team => _storyActor.Team;
        protected override ArtworkDirection ArtworkDirection => _storyActor.ArtworkDirection;
        protected override AdventureSpecialEffectType ShowEffect => _storyActor.EffectShow;
        protected override AdventureSpecialEffectType HideEffect => _storyActor.EffectHide;
    }
}
