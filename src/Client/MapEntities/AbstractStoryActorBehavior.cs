/*
 * Builds and shows the visual for a map story actor, which is a wielder, a troop or a prisoner,
 * using what subclasses supply through abstract properties. ReloadInstance destroys any previous
 * visual and creates a new one under _parent. SetupInstance then resets the new visual's
 * transform, team color and facing, and starts a short timer after which Update asks the parent
 * raycaster to refresh. ReloadVisibility shows or hides _parent with an alpha fade and can play a
 * special effect at the visual's position. A fade only reaches a visual whose sprite animator
 * SetupInstance has already cached, so ReloadInstance comes before ReloadVisibility.
 */
using DG.Tweening;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public abstract class AbstractStoryActorBehavior : MonoBehaviour
    {
        [Inject] protected IWielderLookup _wielderLookup;
        [Inject] protected IFactionLookup _factionLookup;
        /// <summary>
        /// Optional: when it is absent no team is found, and SetupInstance passes -1 as the color.
        /// </summary>
        [InjectOptional] private ICommonAdventureFacade _adventureFacade;
        [Inject] private ISpecialEffectsManager _effectsManager;

        /// <summary>
        /// Holder of the spawned visual. Visibility is switched by activating this object, not the
        /// visual itself.
        /// </summary>
        [SerializeField] private Transform _parent;
        /// <summary>
        /// Indexed by the integer value of StoryActorPrisonerType, so the order must match that
        /// enum.
        /// </summary>
        [SerializeField] private GameObject[] _prisonerPrefabs;

        private GameObject _instance;
        /// <summary>
        /// Set by SetupInstance. Update counts _dirtyTimer down and refreshes the raycaster once
        /// when it reaches zero.
        /// </summary>
        private bool _isDirty;
        private float _dirtyTimer;

        private ISpriteAnimator _spriteAnimator;
        /// <summary>
        /// Alpha tween in progress. Fade kills it before starting another, so two tweens never
        /// drive the alpha at once.
        /// </summary>
        private Tween _fadeTween;

        private const float _alphaFadeDuration = 0.33f;

        protected abstract bool IsVisible { get; }
        protected abstract StoryActorType Type { get; }
        protected abstract CommanderReference Wielder { get; }
        protected abstract TroopReference Troop { get; }
        protected abstract StoryActorPrisonerType PrisonerType { get; }
        protected abstract StartingTeamType Team { get; }
        protected abstract ArtworkDirection ArtworkDirection { get; }
        protected abstract AdventureSpecialEffectType ShowEffect { get; }
        protected abstract AdventureSpecialEffectType HideEffect { get; }

        /// <summary>
        /// Returns whether a visual was or will be created. A wielder's prefab loads
        /// asynchronously, so true can come back before _instance points at the new object.
        /// </summary>
        protected bool ReloadInstance()
        {
            // Destroy existing
            if (_instance != null)
            {
                // Clears the parent raycaster's targets before the old visual is destroyed.
                // SetupInstance later schedules a Refresh of the same raycaster.
                gameObject.GetComponentInParent<IObjectRaycasterBehavior>()?.SetTargets(null);
                Destroy(_instance);
            }

            switch (Type)
            {
                case StoryActorType.Wielder:
                    return InstantiateWielder(Wielder);

                case StoryActorType.Troop:
                    return InstantiateTroop(Troop);

                case StoryActorType.Prisoner:
                    return InstantiatePrisoner(PrisonerType);

                default:
                    // Any other StoryActorType throws rather than leaving the actor without a
                    // visual.
                    throw new System.NotImplementedException($"Missing implementation for {Type}");
            }
        }

        private bool InstantiateWielder(CommanderReference reference)
        {
            var wielderDef = _wielderLookup.Get(reference);
            // A lookup miss returns false and leaves no visual.
            if (wielderDef == default)
            {
                return false;
            }

            // The prefab loads asynchronously. Parenting and SetupInstance run in this callback,
            // after the method has already returned true.
            wielderDef.InstantiatePrefab().Wait(instance =>
            {
                _instance = instance;
                _instance.transform.SetParent(_parent);
                SetupInstance();
            });

            return true;
        }

        private bool InstantiateTroop(TroopReference reference)
        {
            var troopDef = _factionLookup.GetUnit(reference);
            if (troopDef == default)
            {
                return false;
            }

            // Three checks must pass: the unit definition, its visual definition and an adventure
            // prefab. Any miss returns false with no visual.
            var troopVisuals = _factionLookup.GetUnitVisualDefinition(reference);
            if (troopVisuals == default)
            {
                return false;
            }

            if (troopVisuals.AdventurePrefab == default)
            {
                Debug.Log($"No Adventure Prefab is set for {reference}. This needs to be fixed by a developer!");
                return false;
            }
            _instance = Instantiate(troopVisuals.AdventurePrefab, Vector3.zero, Quaternion.identity, _parent);
            
            SetupInstance();

            return true;
        }

        private bool InstantiatePrisoner(StoryActorPrisonerType prisonerType)
        {
            // The enum's integer value picks the prefab. For example, a value of 2 with only two
            // prefabs is out of range and returns false.
            int index = (int)prisonerType;
            if (index >= 0 && index < _prisonerPrefabs.Length)
            {
                var prefab = _prisonerPrefabs[index];

                _instance = Instantiate(prefab, Vector3.zero, Quaternion.identity, _parent);

                SetupInstance();

                return true;
            }

            return false;
        }

        private void SetupInstance()
        {
            // Resets the local transform so the visual sits exactly on _parent, whatever the
            // prefab's own transform was.
            _instance.transform.localPosition = Vector3.zero;
            _instance.transform.localScale = Vector3.one;
            _instance.transform.localRotation = Quaternion.identity;

            // Null when there is no adventure facade, which makes the color below -1.
            var col = _adventureFacade?.Teams.Get(Team.GetTeamId());

            // Set color
            TeamColorController teamColorControler = _instance.GetComponent<TeamColorController>();
            if (teamColorControler != default)
            {
                teamColorControler.Color = col != null ? col.Color : -1;
            }

            // Set alignment
            var isLeft = ArtworkDirection == ArtworkDirection.Left;

            _spriteAnimator = _instance.GetComponent<ISpriteAnimator>();
            if (_spriteAnimator != default)
            {
                _spriteAnimator.FlipX = isLeft;
            }
            else
            {
                // Handle NPCs as well            
                _instance.transform.localScale = isLeft ? new Vector3(-1, 1, 1) : Vector3.one;
            }

            // Delays the raycaster refresh in Update by 0.1 seconds.
            _isDirty = true;
            _dirtyTimer = 0.1f;
        }

        /// <summary>
        /// Event entry point: it always animates, never switches instantly, and plays the effect it
        /// is given.
        /// </summary>
        protected void OnStoryActorChanged(AdventureSpecialEffectType vfx)
        {
            ReloadVisibility(vfx, false);
        }

        protected void ReloadVisibility(AdventureSpecialEffectType vfx, bool instantAlpha)
        {
            // When visible, activate the holder and fade in from 0. When hidden, act only if the
            // holder is still active: fade out, then deactivate it when the fade completes, so a
            // hidden actor is not faded twice.
            if (IsVisible)
            {
                _parent.gameObject.SetActive(true);
                Fade(0, 1, instantAlpha ? 0 : _alphaFadeDuration);

                // Apply effect if wanted
                if (_instance != default && vfx != AdventureSpecialEffectType.None)
                {
                    // The effect plays in both branches, on show and on hide.
                    _effectsManager.Apply((ushort)vfx, _instance.transform.position);
                }
            }
            else if (_parent.gameObject.activeSelf)
            {
                Fade(1, 0, instantAlpha ? 0 : _alphaFadeDuration, () =>
                {
                    _parent.gameObject.SetActive(false);
                });

                // Apply effect if wanted
                if (_instance != default && vfx != AdventureSpecialEffectType.None)
                {
                    _effectsManager.Apply((ushort)vfx, _instance.transform.position);
                }
            }
        }

        /// <summary>
        /// With no sprite animator there is nothing to fade, so onComplete runs at once and a hide
        /// deactivates the holder immediately. A duration of 0 or less sets the final alpha at
        /// once.
        /// </summary>
        private void Fade(float from, float to, float duration, System.Action onComplete = null)
        {
            _fadeTween?.Kill();
            _fadeTween = null;
            if (_spriteAnimator == default)
            {
                onComplete?.Invoke();
                return;
            }

            if (duration <= 0)
            {
                _spriteAnimator.Alpha = to;
                onComplete?.Invoke();
                return;
            }

            _spriteAnimator.Alpha = from;

            // Starts from the alpha set above; any unfinished earlier tween was stopped first.
            _fadeTween = DOTween.To(() => _spriteAnimator.Alpha, x => _spriteAnimator.Alpha = x, to, duration)
            .OnComplete(() => onComplete?.Invoke());
        }

        private void ban()
        {
            _parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Counts down across frames the delay set by SetupInstance, then refreshes the raycaster
        /// once. For example, 0.1 s at about 0.016 s per frame takes about seven frames.
        /// </summary>
        private void Update()
        {
            if (_isDirty)
            {
                _dirtyTimer -= Time.deltaTime;
                if (_dirtyTimer <= 0)
                {
                    gameObject.GetComponentInParent<IObjectRaycasterBehavior>()?.Refresh();
                    _isDirty = false;
                }
            }
        }

    }
}
