/*
 * Lets a user choose a spell, a tier and a target, then casts that tier's battle effect on the
 * playground troops or tile. Start builds its own DI container, data loader and
 * SpecialEffectsManager, then subscribes to that manager's damage and completion events. Each
 * damage event plays a Hit animation on the chosen troops, and an Idle animation follows once the
 * left menu reports its animation complete. When the loop toggle is on, each completed effect
 * triggers a new cast. Changing the spell, tier or target removes looping effects from all three
 * targets so old effects do not linger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Tools.Effects
{
    public class TroopEffectPlaygroundSpellMenu : MonoBehaviour
    {
        [Header("Spell select")]
        [SerializeField] private UIButton _spellLeftButton;
        [SerializeField] private UITextMesh _spellName;
        [SerializeField] private UIButton _spellRightButton;
        [SerializeField] private SpellTypes _defaultSpell = SpellTypes.BurningFury;

        /// <summary>
        /// Selected spell; wraps at the first and last values in SpellTypes declaration order.
        /// </summary>
        private SpellTypes _currentSpellType;
        
        [Header("Spell Tier")]
        [SerializeField] private UIButton _tierLeftButton;
        [SerializeField] private UITextMesh _spellTier;
        [SerializeField] private UIButton _tierRightButton;
        /// <summary>
        /// Index passed to GetTier; it runs from the definition's LowestAvailableTier up to
        /// Tiers.Count - 1 and wraps at both ends.
        /// </summary>
        private int _currentTierIndex;
        
        [Header("Target select")]
        [SerializeField] private UIButton _targetLeftButton;
        [SerializeField] private UITextMesh _targetName;
        [SerializeField] private UIButton _targetRightButton;
        
        /// <summary>
        /// Member names are shown directly as the target label, so renaming a member changes the UI
        /// text. The arrows cycle through members by value, so they need values 0 to 4 in this
        /// order.
        /// </summary>
        private enum TargetType
        {
            Left_Troop,
            Right_Troop,
            Tile,
            Both_troops,
            All_available_targets
        }
        private TargetType _currentTarget;
        
        [Header("Stuff")]
        [SerializeField] SpellManifest _spellManifest;
        [SerializeField] SpecialEffectsManifest _manifest;
        [SerializeField] private UIButton _castButton;
        [SerializeField] GameObject _leftTroopParent;
        [SerializeField] GameObject _rightTroopParent;
        [SerializeField] GameObject _tileTarget;
        [SerializeField] UITextMesh _errorText;
        [SerializeField] private TroopEffectPlaygroundMenu _leftMenu;
        [SerializeField] private TroopEffectPlaygroundMenu _rightMenu;
        [SerializeField] private Toggle _loopToggle;
        
        private ResourceDataLoader _dataLoader;
        private DiContainer _container;
        private SpecialEffectsManager _effectManager;
        private ISpellDefinition _currentSpellDefinition;
        [Inject] private ILocalizationHandler _localizationHandler;
        private SpellTier _currentSpellTier;
        /// <summary>
        /// Target component added to the tile object in Start; troop targets are looked up under
        /// the troop parents on every use instead of being stored.
        /// </summary>
        private ISpecialEffectTarget _tileEffectTarget;
        
        private void Start()
        {
            _errorText.gameObject.SetActive(false);
            _spellLeftButton.OnClicked += HandleSpellLeftClicked;
            _spellRightButton.OnClicked += HandleSpellRightClicked;
            _tierLeftButton.OnClicked += HandleTierLeftClicked;
            _tierRightButton.OnClicked += HandleTierRightClicked;
            _targetLeftButton.OnClicked += HandleTargetLeftClicked;
            _targetRightButton.OnClicked += HandleTargetRightClicked;
            _castButton.OnClicked += HandleCastClicked;
            
            _container = new DiContainer();
            _dataLoader = new ResourceDataLoader();
            // Effects are played through this local manager, with the inspector-assigned manifest
            // as their source.
            _effectManager = new SpecialEffectsManager(_container, _manifest);
            _effectManager.OnSpecialEffectDamage += HandleDamage;
            _effectManager.OnSpecialEffectComplete += HandleEffectComplete;
            
            _currentSpellType = _defaultSpell;
            // Loading the definition also sets the tier to the lowest available one and updates
            // the tier and name labels.
            LoadCurrentSpellDefinition();
            
            // _currentTarget starts at Left_Troop (0), so this step moves the first selection to
            // Right_Troop and sets the label.
            HandleTargetRightClicked();
            _tileEffectTarget = _tileTarget.AddComponent<TroopEffectPlaygroundTarget>();
        }

        private void OnDestroy()
        {
            _spellLeftButton.OnClicked -= HandleSpellLeftClicked;
            _spellRightButton.OnClicked -= HandleSpellRightClicked;
            _tierLeftButton.OnClicked -= HandleTierLeftClicked;
            _tierRightButton.OnClicked -= HandleTierRightClicked;
            _targetLeftButton.OnClicked -= HandleTargetLeftClicked;
            _targetRightButton.OnClicked -= HandleTargetRightClicked;
            _castButton.OnClicked -= HandleCastClicked;
            _effectManager.OnSpecialEffectDamage -= HandleDamage;
            _effectManager.OnSpecialEffectComplete -= HandleEffectComplete;
        }

        /// <summary>
        /// With looping enabled, a finished effect immediately recasts the current selection, which
        /// keeps the effect repeating until the toggle is turned off.
        /// </summary>
        private void HandleEffectComplete(ushort effectId)
        {
            if(!_loopToggle.isOn) return;
            
            HandleCastClicked();
        }

        /// <summary>
        /// The int argument is not used; the current target selection alone decides which troop
        /// menus play the Hit animation.
        /// </summary>
        private void HandleDamage(int obj)
        {
            switch (_currentTarget)
            {
                case TargetType.Left_Troop:
                    // Subscribed right before each Hit and removed in HandleAnimationComplete, so
                    // the handler runs once per hit.
                    _leftMenu.OnAnimationComplete += HandleAnimationComplete;
                    _leftMenu.PlayAnimation("Hit");
                    break;
                case TargetType.Right_Troop:
                    _rightMenu.OnAnimationComplete += HandleAnimationComplete;
                    _rightMenu.PlayAnimation("Hit");
                    break;
                case TargetType.Both_troops:
                    // Only the left menu's completion is listened to, so both troops return to
                    // Idle when the left animation ends.
                    _leftMenu.OnAnimationComplete += HandleAnimationComplete;
                    _leftMenu.PlayAnimation("Hit");
                    _rightMenu.PlayAnimation("Hit");
                    break;
                case TargetType.All_available_targets:
                    _leftMenu.OnAnimationComplete += HandleAnimationComplete;
                    _leftMenu.PlayAnimation("Hit");
                    _rightMenu.PlayAnimation("Hit");
                    break;
                // A tile has no troop animation, so tile damage is ignored.
                case TargetType.Tile:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unsubscribes first so the next damage event can subscribe again without stacking
        /// handlers, then returns both troops to Idle.
        /// </summary>
        private void HandleAnimationComplete()
        {
            _leftMenu.OnAnimationComplete -= HandleAnimationComplete;
            _leftMenu.PlayAnimation("Idle");
            _rightMenu.PlayAnimation("Idle");
        }

        /// <summary>
        /// Stops any looping animation on both menus and clears looping effects before applying the
        /// new one, so only the latest cast is visible.
        /// </summary>
        private void HandleCastClicked()
        {
            _leftMenu.StopLoop();
            _rightMenu.StopLoop();
            
            RemoveLooping();
            
            var targets = GetTargets();
            
            // An empty list means either a target mismatch, which GetTargets has already reported,
            // or a spell target type with no handling, so nothing is cast.
            if(targets.Count == 0) return;
            _effectManager.Apply((ushort)_currentSpellTier.BattleSpecialEffect, targets);
        }

        /// <summary>
        /// Maps the spell tier's target type and the UI selection to effect targets. Troop-style
        /// spells get troop targets, and Tile and EmptyTile spells can also get the tile. Target
        /// types not listed in either group return an empty list.
        /// </summary>
        private List<ISpecialEffectTarget> GetTargets()
        {
            var targets = new List<ISpecialEffectTarget>();
            switch (_currentSpellTier.Target)
            {
                case SpellTargetType.Self:
                case SpellTargetType.EnemySingle:
                case SpellTargetType.EnemyVertically:
                case SpellTargetType.EnemyAll:
                case SpellTargetType.EnemyForwardSlash:
                case SpellTargetType.EnemyReverseSlash:
                case SpellTargetType.EnemyTargetCoordinates:
                case SpellTargetType.HostileCommandant:
                case SpellTargetType.FriendlySingle:
                case SpellTargetType.FriendlyCommandant:
                case SpellTargetType.TileOrItsInhabitant:
                case SpellTargetType.Hostile:
                    // For troop-style spells, All_available_targets means both troops only; the
                    // tile is never added.
                    switch (_currentTarget)
                    {
                        case TargetType.Left_Troop:
                            targets.Add(_leftTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.Right_Troop:
                            targets.Add(_rightTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.Both_troops:
                        case TargetType.All_available_targets:
                            targets.Add(_leftTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            targets.Add(_rightTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.Tile:
                            // No target is added, so the cast stops after the message is shown.
                            ShowError("Incorrect selection. Spell wants troops but selected target in UI is Tile");
                            break;
                        
                    }
                    break;
                
                // Tile spells accept any selection. Here All_available_targets adds the tile
                // first, then both troops, giving three targets.
                case SpellTargetType.Tile:
                case SpellTargetType.EmptyTile:
                    switch (_currentTarget)
                    {
                        case TargetType.Left_Troop:
                            targets.Add(_leftTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.Right_Troop:
                            targets.Add(_rightTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.Both_troops:
                            targets.Add(_leftTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            targets.Add(_rightTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.All_available_targets:
                            targets.Add(_tileEffectTarget);
                            targets.Add(_leftTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            targets.Add(_rightTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
                            break;
                        case TargetType.Tile:
                            targets.Add(_tileEffectTarget);
                            break;
                    }
                    break;
            }

            return targets;
        }

        /// <summary>
        /// Shows a message that slides from local x 0 to x 100 over 2 seconds and back again,
        /// because of two yoyo loops, then hides it after about 4 seconds.
        /// </summary>
        private void ShowError(string errorText)
        {
            _errorText.transform.localPosition = Vector3.zero;
            _errorText.Text = errorText;
            _errorText.gameObject.SetActive(true);
            var rect = _errorText.GetComponent<RectTransform>();
            // Kills the previous message tween so a new error restarts the slide from zero instead
            // of competing with the old one.
            rect.DOKill();
            rect.DOLocalMoveX(100, 2.0f).SetEase(Ease.InOutSine).SetLoops(2,LoopType.Yoyo).OnComplete(()=>_errorText.gameObject.SetActive(false));
        }

        private void HandleTierLeftClicked()
        {
            Debug.Log("Lowest available "+_currentSpellDefinition.LowestAvailableTier+" count "+_currentSpellDefinition.Tiers.Count);
            // Stepping down from the lowest available tier wraps to the highest. With
            // LowestAvailableTier 1 and four tiers, a left click from 1 moves to 3.
            if (_currentTierIndex == _currentSpellDefinition.LowestAvailableTier)
            {
                Debug.Log("Reached min");
                _currentTierIndex = _currentSpellDefinition.Tiers.Count - 1;
            }
            else
            {
                _currentTierIndex--;
            }
            LoadCurrentTier();
        }

        private void HandleTierRightClicked()
        {
            Debug.Log("Lowest available "+_currentSpellDefinition.LowestAvailableTier+" count "+_currentSpellDefinition.Tiers.Count);
            // Stepping up from the top index wraps back to the lowest available tier, so tiers
            // below it are never selected.
            if (_currentTierIndex == _currentSpellDefinition.Tiers.Count - 1)
            {
                Debug.Log("Reached max");
                _currentTierIndex = _currentSpellDefinition.LowestAvailableTier;
            }
            else
            {
                _currentTierIndex++;
            }
            LoadCurrentTier();
        }

        /// <summary>
        /// Every tier change runs through here, so the label and the looping-effect cleanup stay in
        /// step with _currentTierIndex.
        /// </summary>
        private void LoadCurrentTier()
        {
            _currentSpellTier = _currentSpellDefinition.GetTier(_currentTierIndex);
            _spellTier.Text = "Tier: " + _currentTierIndex;
            RemoveLooping();
        }

        private void HandleSpellRightClicked()
        {
            // Enum.GetValues returns values sorted by underlying value, so first and last here
            // mean the lowest and highest SpellTypes values.
            var last = Enum.GetValues(typeof(SpellTypes)).Cast<SpellTypes>().Last();
            if (_currentSpellType == last)
            {
                _currentSpellType = Enum.GetValues(typeof(SpellTypes)).Cast<SpellTypes>().First();
            }
            else
            {
                // The last value was handled just above, so Next is not asked to step past the
                // end, where it would return default(T).
                _currentSpellType = _currentSpellType.Next();
            }
            LoadCurrentSpellDefinition();
        }

        private void HandleSpellLeftClicked()
        {
            var first = Enum.GetValues(typeof(SpellTypes)).Cast<SpellTypes>().First();
            if (_currentSpellType == first)
            {
                _currentSpellType = Enum.GetValues(typeof(SpellTypes)).Cast<SpellTypes>().Last();
            }
            else
            {
                _currentSpellType = _currentSpellType.Previous();
            }
            LoadCurrentSpellDefinition();
        }


        /// <summary>
        /// Resets the tier to the definition's lowest available tier on every spell change, so a
        /// tier chosen for one spell never carries over to another.
        /// </summary>
        private void LoadCurrentSpellDefinition()
        {
            _currentSpellDefinition = _spellManifest.GetDefinition((ushort)_currentSpellType);
            _currentTierIndex = _currentSpellDefinition.LowestAvailableTier;
            LoadCurrentTier();
            _spellName.Text = _localizationHandler.GetText(_currentSpellDefinition.NameKey);
            RemoveLooping();
        }

        private void HandleTargetRightClicked()
        {
            RemoveLooping();
            if (_currentTarget == TargetType.All_available_targets)
            {
                _currentTarget = TargetType.Left_Troop;
            }
            else
            {
                // Arithmetic on the enum relies on TargetType values being the consecutive numbers
                // 0 to 4; the wrap above keeps the value inside that range.
                _currentTarget++;                    
            }

            _targetName.Text = _currentTarget.ToString();
        }

        private void HandleTargetLeftClicked()
        {
            RemoveLooping();
            if (_currentTarget == TargetType.Left_Troop)
            {
                _currentTarget = TargetType.All_available_targets;
            }
            else
            {
                _currentTarget--;                    
            }

            _targetName.Text = _currentTarget.ToString();
        }

        /// <summary>
        /// Clears looping effects on both troop targets and on the tile, whichever of them the last
        /// cast used.
        /// </summary>
        private void RemoveLooping()
        {
            _effectManager.RemoveAllLoopingEffects(_leftTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
            _effectManager.RemoveAllLoopingEffects(_rightTroopParent.GetComponentInChildren<TroopEffectPlaygroundTarget>());
            _effectManager.RemoveAllLoopingEffects(_tileEffectTarget);
        }
    }
}
