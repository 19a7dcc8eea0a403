/*
 * Adapts story-actor blueprint data for main-menu map views, where actors are always visible and
 * play no show or hide effects. TrySetupStoryActor reads a blueprint's story-actor defaults and
 * lets the map entity format overwrite them. It then wraps the result in this component and hands
 * it to the StoryActorRuntimeBehavior found under the view. The data properties afterwards read
 * straight from that stored data.
 */
using System;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
	internal partial class MainMenuStoryActorComponent : IStoryActorComponent
	{
		private readonly StoryActorComponentOverridableData _overridableData;

		private Action<AdventureSpecialEffectType> _onVisibleChanged;

		public static void TrySetupStoryActor(
			DiContainer container,
			IMapEntityBlueprint blueprint,
			MapEntityFormat format,
			IMapEntityView view,
			IObjectSerializer objectSerializer)
		{
			// Entities whose blueprint has no story-actor component get nothing, so this can be
			// called for any map entity.
			var componentBlueprint = blueprint.GetComponentBlueprint<StoryActorComponent>(); 
			if (componentBlueprint == null)
			{
				return;
			}
			
			var defaultData = (StoryActorComponentOverridableData) componentBlueprint.CreateOverridableData();
			
			// Format values overwrite the blueprint defaults in place, so the component sees the
			// per-entity overrides.
			format.PopulateOverridableData(objectSerializer, defaultData);
			
			var storyActor = new MainMenuStoryActorComponent(defaultData);
			var runtime = view.gameObject.GetComponentInChildren<StoryActorRuntimeBehavior>();
			
			container.Inject(runtime); // Done this every time, ideally the Zenject GameObjectContext would inject into the behavior.
			runtime.SetStoryActor(storyActor);
		}

		public Type CommonComponentType { get; }

		public int Priority { get; }
		
		public Action OnVisibleChanged { get; set; }
		/// <summary>
		/// The interface's OnVisibleChanged is backed by its own field, apart from the public
		/// Action property. A handler set through one is not seen through the other.
		/// </summary>
		Action<AdventureSpecialEffectType> IStoryActorComponent.OnVisibleChanged
		{
			get => _onVisibleChanged;
			set => _onVisibleChanged = value;
		}

		public string Name => _overridableData.Name;

		public StoryActorType Type => _overridableData.Type;
		public CommanderReference Wielder => _overridableData.Wielder;

		public TroopReference Troop => _overridableData.Troop;

		public StoryActorPrisonerType PrisonerType => _overridableData.PrisonerType;

		public bool GetIsVisible()
		{
			return true;
		}

		public StartingTeamType Team => _overridableData.Team.Team;

		public ArtworkDirection ArtworkDirection => _overridableData.ArtworkDirection;

		public AdventureSpecialEffectType EffectShow => AdventureSpecialEffectType.NoEffect;

		public AdventureSpecialEffectType EffectHide => AdventureSpecialEffectType.NoEffect;

		public MainMenuStoryActorComponent(StoryActorComponentOverridableData overridableData)
		{
			_overridableData = overridableData;
		}
	}
}
