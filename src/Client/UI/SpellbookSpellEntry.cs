/*
 * Drives one spell's tile in the spellbook: its icon, essence-cost orbs, tier tick and frames, and
 * whether it can be cast. Setup must run first because it stores the spell definition that
 * RefreshState reads; Setup lays out the costs in a can't-cast look, and RefreshState then decides
 * castability for the adventure map or for battle and swaps in castable frames. Hover and
 * selection are held as two flags, and any change restarts the tweens that fade the highlight
 * images. Clicks, drags, hovers and selection changes go out through the public callbacks, and the
 * static helpers map essence types and spell target kinds to colors and target checks.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.ViewSupport;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Client.Battle;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class SpellbookSpellEntry : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IUISelectableHolder
    {
        [HeaderAttribute("General")]
        [SerializeField] private Image _hoverImage;
        [SerializeField] private Image _selectedImage;
        [SerializeField] private Image _spellIconImage;

        [SerializeField] private Image _iconOverlay;
        [SerializeField] private Image _metalFrame;
        [SerializeField] private Sprite _canNotCastMetalFrame;
        [SerializeField] private Sprite _canCastCostFrame;
        [SerializeField] private Sprite _canNotCastCostFrame;
        [SerializeField] private Material _greyscaleMaterial;
        /// <summary>
        /// Metal frames for a castable spell; EnableFrame picks entry tier minus one.
        /// </summary>
        [SerializeField] private List<Sprite> _canCastMetalFrames;
        /// <summary>
        /// Orb tint while the spell can't be cast; EnableFrame switches orbs to the castable color.
        /// </summary>
        [SerializeField] private Color _canNotCastOrbOverlayColor = Color.white;
        [SerializeField] private Color _canCastOrbOverlayColor = Color.white;
        
        [HeaderAttribute("Essence orb sprites")]
        [SerializeField] private Sprite _orderOrb;
        [SerializeField] private Sprite _chaosOrb;
        [SerializeField] private Sprite _destructionOrb;
        [SerializeField] private Sprite _creationOrb;
        [SerializeField] private Sprite _arcanaOrb;
        
        [HeaderAttribute("Cost and button")]
        [SerializeField] private UIButton _button;
        /// <summary>
        /// Read in step with _costFrames and _costTexts by the same index, so those two lists need
        /// at least as many entries as this one.
        /// </summary>
        [SerializeField] private List<Image> _costBackgrounds;
        [SerializeField] private List<Image> _costFrames;
        [SerializeField] private List<UITextMesh> _costTexts;
        [SerializeField] private Image _tierImage;
        /// <summary>
        /// Entry tier minus one is shown; tier 0 falls back to the first entry.
        /// </summary>
        [SerializeField] private List<Sprite> _tierTicks;

        [HeaderAttribute("Spell frames")]
        [SerializeField] private Image _spellFrameOrder;
        [SerializeField] private Image _spellFrameCreation;
        [SerializeField] private Image _spellFrameChaos;
        [SerializeField] private Image _spellFrameArcana;
        [SerializeField] private Image _spellFrameDestruction;
        [SerializeField] private Image _spellFrameDual;
        
        /// <summary>
        /// Each element's frame list is indexed by tier minus one, like _canCastMetalFrames.
        /// </summary>
        [SerializeField] private List<Sprite> _orderFrames;
        [SerializeField] private List<Sprite> _creationFrames;
        [SerializeField] private List<Sprite> _chaosFrames;
        [SerializeField] private List<Sprite> _arcanaFrames;
        [SerializeField] private List<Sprite> _destructionFrames;
        [SerializeField] private List<Sprite> _dualFrames;

        [Inject] private ISpellsLookup _spellsLookup;
        /// <summary>
        /// Optional injection: _adventureFacade is only used by hasEssence, and with no
        /// _battleFacade the battle path finds no valid target, so the spell can't be cast there.
        /// </summary>
        [InjectOptional] private IClientAdventureFacade _adventureFacade;
        [InjectOptional] private IClientBattleFacade _battleFacade;
        
        public bool CanCast { get; private set; }
        public ISpellDefinition SpellDefinition { get; private set; }
        public Image SpellIconImage => _spellIconImage;
        /// <summary>
        /// Subscribers set by the owning spellbook; SafeInvoke or ?.Invoke lets them stay unset.
        /// </summary>
        public Action<SpellbookSpellEntry> OnClicked { get; set; }
        public Action<SpellbookSpellEntry> OnRightClicked { get; set; }
        public Action<SpellbookSpellEntry> OnBeginDragSpell { get; set; }
        public Action<SpellbookSpellEntry> OnHoverEnter { get; set; }
        public Action<SpellbookSpellEntry> OnHoverExit { get; set; }
        public Action<SpellbookSpellEntry, bool> OnSelectedChanged { get; set; }
        
        private int _currentTier;
        private Tween _selectedAnimation;
        private SelectionState _selectionState;
        
        /// <summary>
        /// Flags so hover and selection can hold together; RefreshSelectionVisuals treats the
        /// selected-and-hovered case as hover.
        /// </summary>
        [Flags]
        private enum SelectionState
        {
             Hover = 1 << 0,
             Selected = 1 << 1,
        }

        private bool Selected
        {
            get => (_selectionState & SelectionState.Selected) != 0;
            set => SetSelectionState(value ? _selectionState | SelectionState.Selected : _selectionState & ~SelectionState.Selected);
        }

        private bool Hovered
        {
            get => (_selectionState & SelectionState.Hover) != 0;
            set => SetSelectionState(value ? _selectionState | SelectionState.Hover : _selectionState & ~SelectionState.Hover);
        }

        private void SetSelectionState(SelectionState selectionState)
        {
            // Skipping unchanged states avoids restarting the fade tweens, which would restart the
            // looping pulse.
            if (_selectionState == selectionState) return;
            _selectionState = selectionState;
            RefreshSelectionVisuals();
        }

        private void Awake()
        {
            _button.OnClicked += HandleClick;
            _button.OnRightClicked += HandleRightClick;
        }

        protected void OnEnable()
        {
            // Restores the selected flag from the EventSystem, since OnDisable wipes the flags.
            Selected = EventSystem.current != null &&
                       EventSystem.current.currentSelectedGameObject == gameObject;
        }

        protected void OnDisable()
        {
            // Writing the field directly skips RefreshSelectionVisuals, so no tween starts while
            // the object is disabled.
            _selectionState = 0;
            _selectedAnimation?.Kill();
        }

        public void Setup(ISpellDefinition definition)
        {
            // Activating here means a pooled, hidden entry can be reused by calling Setup again.
            gameObject.SetActive(true);
            
            _spellIconImage.sprite = definition.Icon;
            SpellDefinition = definition;

            // Alpha zero hides both highlights until a hover or selection fades them back in.
            _hoverImage.color = new Color(_hoverImage.color.r,_hoverImage.color.g,_hoverImage.color.b, 0);
            _selectedImage.color = new Color(_selectedImage.color.r,_selectedImage.color.g,_selectedImage.color.b, 0);
            
            // Sort the cost by essence type in descending order
            definition.Cost.Sort((x, y) => y.Type.CompareTo(x.Type));
            
            // The number of slots comes from _costBackgrounds; extra costs beyond that go unshown,
            // and leftover slots are hidden.
            for (var i = 0; i < _costBackgrounds.Count; i++)
            {
                _costFrames[i].gameObject.SetActive(i < definition.Cost.Count);
                _costBackgrounds[i].gameObject.SetActive(i < definition.Cost.Count);
                _costTexts[i].gameObject.SetActive(i < definition.Cost.Count);
                
                if (i < definition.Cost.Count)
                {
                    _costTexts[i].Text = definition.Cost[i].Amount.ToString();
                    _costBackgrounds[i].sprite = GetEssenceOrb(definition.Cost[i].Type);
                    // Every slot starts in the can't-cast look; RefreshState switches it to the
                    // castable look only when the spell can be cast.
                    _costBackgrounds[i].color = _canNotCastOrbOverlayColor;
                    _costFrames[i].sprite = _canNotCastCostFrame;
                }
            }
        }

        public void RefreshState(ICommanderState commanderState, bool isAdventure = false)
        {
            // The tier depends on the commander, so the ticks, frames and target rules below all
            // follow this value.
            _currentTier = _spellsLookup.GetDetails((SpellTypes)SpellDefinition.Id, commanderState).CurrentTier;
            bool hasValidTarget = _battleFacade != null && HasAvailableTargets(_battleFacade.Troops, commanderState, SpellDefinition.GetTier(_currentTier));

            // On the adventure map castability depends only on essence income; in battle it needs
            // a valid target and enough essence in the wallet for one cast.
            CanCast = isAdventure ? hasEssence(SpellDefinition, commanderState) : (
                    hasValidTarget && commanderState.EssenceWallet.CanAffordToCast(SpellDefinition, 1));
            _spellIconImage.material = CanCast ? null : _greyscaleMaterial;
            _iconOverlay.gameObject.SetActive(!CanCast);
            // Example: tier 3 shows _tierTicks[2]; tier 0 and tier 1 both show _tierTicks[0].
            _tierImage.sprite = _currentTier > 0 ? _tierTicks[_currentTier-1] : _tierTicks[0];
            
            // Resetting every frame first means only one element frame stays visible after
            // EnableFrame.
            DisableFrames();
            
            if (CanCast)
            {
                EnableFrame(SpellDefinition);
            }
        }

        public void RefreshSelectionVisuals()
        {
            // Killing the running tweens first keeps an old fade from fighting the new one.
            _hoverImage.DOKill();
            _selectedAnimation?.Kill();

            _hoverImage.DOFade(Hovered ? 1 : 0, .05f).SetEase(Ease.InOutSine);

            // The pulse only plays in interactive input mode and when the entry is selected but
            // not hovered; every other case fades the selection image out.
            if (InputManagerStaticAccessUnsafe.Current?.CurrentInputMode == InputMode.Interactive && Selected && !Hovered)
            {
                var color = _selectedImage.color;
                color.a = 0.5f;
                _selectedImage.color = color;

                // Infinite yoyo loop: alpha swings between 0.5 and 1 every 0.6 seconds until it is
                // killed.
                _selectedAnimation = _selectedImage.DOFade(1, .6f).SetEase(Ease.InOutSine)
                    .SetLoops(-1, LoopType.Yoyo)
                    .OnKill(() => _selectedAnimation = null);
            }
            else
            {
                 _selectedAnimation = _selectedImage.DOFade(0, .05f).SetEase(Ease.InOutSine)
                     .OnKill(() => _selectedAnimation = null);
            }
        }

        /// <summary>
        /// True unless some cost type has a total income below 1. An empty cost list gives true;
        /// e.g. costs of Order and Chaos with Chaos income 0 give false.
        /// </summary>
        private bool hasEssence(ISpellDefinition spellDefinition, ICommanderState commanderState)
        {
            bool hasOne = true;
            foreach (var unused in spellDefinition.Cost.Where(cost => _adventureFacade.Commanders.GetTotalEssenceIncome(commanderState.Id, cost.Type) < 1))
            {
                hasOne = false;
            }

            return hasOne;
        }

        private void HandleClick()
        {
            // A click on an uncastable spell is ignored, but a right click is always passed on.
            if(CanCast)
                OnClicked.SafeInvoke(this);
        }

        private void OnDestroy()
        {
            _button.OnClicked -= HandleClick;
            _button.OnRightClicked -= HandleRightClick;
        }

        private void HandleRightClick()
        {
            OnRightClicked.SafeInvoke(this);
        }

        #region Input Support
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags start dragging the spell out.
            if (eventData.button == PointerEventData.InputButton.Left)
                OnBeginDragSpell.SafeInvoke(this);
        }

        /// <summary>
        /// Implementing IDragHandler makes the EventSystem choose this object as the drag target,
        /// so OnBeginDrag reaches it; no per-frame work is done.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            Hovered = true;
            OnHoverEnter?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hovered = false;
            OnHoverExit?.Invoke(this);
        }

        public void OnSelect(BaseEventData eventData)
        {
            Selected = true;
            OnSelectedChanged?.Invoke(this, true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            Selected = false;
            OnSelectedChanged?.Invoke(this, false);
        }
        #endregion
        

        #region Frames

        /// <summary>
        /// Returns the tile to the can't-cast metal and cost frames; RefreshState follows it with
        /// EnableFrame when the spell can be cast.
        /// </summary>
        private void DisableFrames()
        {
            _spellFrameOrder.gameObject.SetActive(false);
            _spellFrameCreation.gameObject.SetActive(false);
            _spellFrameChaos.gameObject.SetActive(false);
            _spellFrameArcana.gameObject.SetActive(false);
            _spellFrameDestruction.gameObject.SetActive(false);
            _spellFrameDual.gameObject.SetActive(false);

            _metalFrame.sprite = _canNotCastMetalFrame;
            for (var i = 0; i < _costBackgrounds.Count; i++)
            {
                _costFrames[i].sprite = _canNotCastCostFrame;
            }
        }

        private void EnableFrame(ISpellDefinition spell)
        {
            // With no cost, this returns early, so the can't-cast metal frame stays and no element
            // frame is shown.
            if (spell.Cost == null || spell.Cost.Count == 0)
            {
                Debug.LogError("Spell has no cost. Placing it in multi essence sprite to avoid breaking game. Fix the spell definition to avoid this");
                return;
            }

            // Needs _currentTier from 1 up to the frame list's length; a tier of 0 here would
            // index -1 and throw.
            _metalFrame.sprite = _canCastMetalFrames[_currentTier-1];
            for (var i = 0; i < _costBackgrounds.Count; i++)
            {
                _costFrames[i].sprite = _canCastCostFrame;
                _costBackgrounds[i].color = _canCastOrbOverlayColor;
            }

            // Any spell with more than one cost entry gets the shared dual frame rather than an
            // element frame.
            if (spell.Cost.Count > 1)
            {
                _spellFrameDual.sprite = _dualFrames[_currentTier-1];
                _spellFrameDual.gameObject.SetActive(true);
                return;
            }
            
            // Setup's descending sort decides which type is Cost[0], though only single-cost
            // spells get this far.
            switch (spell.Cost[0].Type)
            {
                case EssenceType.Order:
                    _spellFrameOrder.sprite = _orderFrames[_currentTier-1];
                    _spellFrameOrder.gameObject.SetActive(true);
                    break;
                case EssenceType.Creation:
                    _spellFrameCreation.sprite = _creationFrames[_currentTier-1];
                    _spellFrameCreation.gameObject.SetActive(true);
                    break;
                case EssenceType.Chaos:
                    _spellFrameChaos.sprite = _chaosFrames[_currentTier-1];
                    _spellFrameChaos.gameObject.SetActive(true);
                    break;
                case EssenceType.Arcana:
                    _spellFrameArcana.sprite = _arcanaFrames[_currentTier-1];
                    _spellFrameArcana.gameObject.SetActive(true);
                    break;
                case EssenceType.Destruction:
                    _spellFrameDestruction.sprite = _destructionFrames[_currentTier-1];
                    _spellFrameDestruction.gameObject.SetActive(true);
                    break;
                default:
                    // An essence type with no frame stops the refresh with an exception, unlike
                    // the color and orb helpers, which only warn.
                    throw new ArgumentOutOfRangeException();
            }
        }

        

        /// <summary>
        /// Unknown types log a warning and give white, so callers always get a usable color.
        /// </summary>
        public static Color GetDarkEssenceColor(EssenceType essenceType)
        {
            Color color = Color.white;
            switch (essenceType)
            {
                case EssenceType.Order:
                    color = ColorUtilities.EssenceColorsDark.Order;
                    break;
                case EssenceType.Creation:
                    color = ColorUtilities.EssenceColorsDark.Creation;
                    break;
                case EssenceType.Chaos:
                    color = ColorUtilities.EssenceColorsDark.Chaos;
                    break;
                case EssenceType.Arcana:
                    color = ColorUtilities.EssenceColorsDark.Arcana;
                    break;
                case EssenceType.Destruction:
                    color = ColorUtilities.EssenceColorsDark.Destruction;
                    break;
                default:
                    Debug.LogWarning($"EssenceType {essenceType} not available!");
                    break;
            }
            return color;
        }
        
        private Sprite GetEssenceOrb(EssenceType essenceType)
        {
            // Stays null for an unknown type, which leaves the orb image with no sprite.
            Sprite sprite = null;

            switch (essenceType)
            {
                case EssenceType.Order:
                    sprite = _orderOrb;
                    break;
                case EssenceType.Creation:
                    sprite = _creationOrb;
                    break;
                case EssenceType.Chaos:
                    sprite = _chaosOrb;
                    break;
                case EssenceType.Arcana:
                    sprite = _arcanaOrb;
                    break;
                case EssenceType.Destruction:
                    sprite = _destructionOrb;
                    break;
                default:
                    Debug.LogWarning($"EssenceType {essenceType} not available!");
                    break;
            }
            return sprite;
        }

        /// <summary>
        /// Same mapping as GetDarkEssenceColor but from the normal palette, with the same white
        /// fallback.
        /// </summary>
        public static Color GetEssenceColor(EssenceType essenceType)
        {
            Color color = Color.white;
            switch (essenceType)
            {
                case EssenceType.Order:
                    color = ColorUtilities.EssenceColors.Order;
                    break;
                case EssenceType.Creation:
                    color = ColorUtilities.EssenceColors.Creation;
                    break;
                case EssenceType.Chaos:
                    color = ColorUtilities.EssenceColors.Chaos;
                    break;
                case EssenceType.Arcana:
                    color = ColorUtilities.EssenceColors.Arcana;
                    break;
                case EssenceType.Destruction:
                    color = ColorUtilities.EssenceColors.Destruction;
                    break;
                default:
                    Debug.LogWarning($"EssenceType {essenceType} not available!");
                    break;
            }
            return color;
        }
        #endregion
        
        #region Spell cast with hover?
        public void SortLast()
        {
            // Last sibling is drawn on top of the other entries under the same parent.
            transform.SetAsLastSibling();
        }
        #endregion

        public Selectable GetSelectable()
        {
            // Hands back the button's selectable so navigation and focus land on the button, not
            // this object.
            return _button.GetSelectable();
        }

        /// <summary>
        /// Tells whether a spell tier has anything to cast on. Kinds that need no troop target
        /// always pass, and troop kinds pass when at least one matching troop is not immune to
        /// magic.
        /// </summary>
        public static bool HasAvailableTargets(IClientBattleTroopFacade troopFacade, ICommanderState commanderState, SpellTier spellTier)
        {
            switch (spellTier.Target)
            {
                case SpellTargetType.None:
                case SpellTargetType.Global:
                case SpellTargetType.Self:
                case SpellTargetType.AllWizards:
                case SpellTargetType.Settlement:
                case SpellTargetType.Custom:
                    return true;
                
                case SpellTargetType.Troops:
                case SpellTargetType.Retreat:
                    // Only these two kinds check that the troop is alive; the other kinds rely on
                    // what the facade queries return.
                    return troopFacade.All.Any(t => t.GetIsAlive() && !t.IsImmuneToMagic());
                
                case SpellTargetType.TroopsInjuredFriendly:
                case SpellTargetType.TroopsSelf:
                    // The injured variants only check that an ally or enemy exists, not that one
                    // is hurt.
                    return troopFacade.GetAllAlliesOf(commanderState.TeamId).Any(t => !t.IsImmuneToMagic());
                
                case SpellTargetType.TroopsInjuredEnemy:
                case SpellTargetType.TroopsEnemy:
                    return troopFacade.GetAllEnemiesOf(commanderState.TeamId).Any(t => !t.IsImmuneToMagic());

                case SpellTargetType.TroopsInjuredRangedEnemy:
                case SpellTargetType.TroopsRangedEnemy:
                    return troopFacade.GetAllRangedEnemiesOf(commanderState.TeamId).Any(t => !t.IsImmuneToMagic());

                case SpellTargetType.TroopsInjuredRangedFriendly:
                case SpellTargetType.TroopsRangedFriendly:
                    return troopFacade.GetAllRangedAlliesOf(commanderState.TeamId).Any(t => !t.IsImmuneToMagic());

                case SpellTargetType.DefinedBacteriaType:
                    return troopFacade.GetAllWithBacteriaType(spellTier.TargetBacteriaType).Any(t => !t.IsImmuneToMagic());

                default:
                    // A target kind missing from this switch throws, so new kinds must be added
                    // here before a tier that uses them is shown.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
