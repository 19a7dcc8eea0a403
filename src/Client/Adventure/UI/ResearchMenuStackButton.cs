/*
 * Drives one research stack button in the research menu. SetResearch stores the stack, map entity
 * and buy sound, then Refresh recomputes everything from the adventure facade: the next tier to
 * buy, whether the local team may buy it this turn, the icon material, the level indicators and
 * the tooltip details. Refresh runs again after each click and on resource updates for the locally
 * controlled team while enabled. A buyable click plays highlight, glow and scale tweens and the
 * buy sound, then reports through OnClicked; any other click beeps. Gamepad selection swaps
 * sprites on the selection images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Research;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ResearchMenuStackButton : MonoBehaviour, IPoolable, ISelectHandler, IDeselectHandler
    {
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IBacteriaLookup _bacteriaLookup;
        [Inject] private SoundManager _soundManager;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private IInputManager _inputManager;

        [SerializeField] private UIButton _button;
        [SerializeField] private UIImage _iconImage;
        [SerializeField] private Image _highlightImage;
        [SerializeField] private CanvasGroup _buyHighlightImage;
        [SerializeField] private Image _imageGlow;
        [SerializeField] private Material _cannotUseMaterial;
        [SerializeField] private Material _teamColorMaterial;

        [SerializeField] private GameObject _maxedOutVisuals;
        [SerializeField] private List<ResearchMenuStackButtonLevelIndicator> _levelIndicators;

        [SerializeField] private Sprite researchTopIcon;


        [SerializeField] private TeamColorUINode _teamColorUINode;
        [SerializeField] private UIImage _iconBackground;

        [Tooltip("Sprite to swap to to when the button is selected.")]
        [SerializeField]
        private Sprite _selectedSprite;

        [Tooltip("Images to swap the sprite on when the button is selected.")]
        [SerializeField]
        private Image[] _selectionImages;

        [SerializeField] private StaticTooltipLocation _gamepadStaticTooltipLocation;


        /// <summary>
        /// Stays -1 until SetResearch runs; Refresh treats any negative id as a missing building.
        /// </summary>
        private int _mapEntityID = -1;
        private bool _yourTurn = true;

        private ResearchStack _researchStack;
        private bool _canBuy = false;
        private bool _missingBuilding = false;

        /// <summary>
        /// Research type of the first unowned tier found by Refresh, reported by HandleClicked;
        /// when every tier is owned it keeps its old value, but _canBuy is then false so no click
        /// reports it.
        /// </summary>
        private ResearchTypes _researchToBuy;

        private Sequence _buyHighlightSeq;

        private string _buySoundKey;

        /// <summary>
        /// Original sprites of _selectionImages captured in Awake, same indices, so deselecting can
        /// restore each one.
        /// </summary>
        private Sprite[] _defaultSprites;


        /// <summary>
        /// Invoked only from a buyable click, with this button, the research type to buy and the
        /// map entity id.
        /// </summary>
        public Action<ResearchMenuStackButton, ResearchTypes, int> OnClicked { get; set; }
        public bool Active { get; set; }

        public UIButton Button => _button;

        /// <summary>
        /// Pass-through to the static tooltip location component used for gamepad tooltips.
        /// </summary>
        public RectTransform GamepadStaticTooltipLocation
        {
            get => _gamepadStaticTooltipLocation.GamepadLocation;
            set => _gamepadStaticTooltipLocation.GamepadLocation = value;
        }

        protected void Awake()
        {
            _defaultSprites = new Sprite[_selectionImages.Length];
            for (int i = 0; i < _defaultSprites.Length; i++)
            {
                _defaultSprites[i] = _selectionImages[i].sprite;
            }
        }

        protected void OnEnable()
        {
            // Every subscription here is undone in OnDisable, so a disabled button stops reacting
            // to clicks, hovers and resource updates.
            _button.OnClicked += HandleClicked;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;

            _adventureFacade.Commands.OnResourceUpdated += HandleResourceUpdated;

            // Re-applies gamepad selection sprites when the object is enabled while already
            // selected; skipped when no event system exists.
            if (EventSystem.current != null)
            {
                RefreshSelectionVisuals(EventSystem.current.currentSelectedGameObject == this.gameObject);
            }
        }

        protected void OnDisable()
        {
            _button.OnClicked -= HandleClicked;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;

            _adventureFacade.Commands.OnResourceUpdated -= HandleResourceUpdated;
        }


        private void HandleResourceUpdated(ResourceUpdatedPayload payload)
        {
            // Refresh only evaluates the locally controlled team, so updates for other teams are
            // ignored.
            if (_adventureFacade.Teams.LocalTeamInControlId == payload.TeamId)
            {
                Refresh();
            }
        }

        public void SetResearch(ResearchStack stack, int mapEntityId, string buySoundKey)
        {
            _researchStack = stack;
            _mapEntityID = mapEntityId;
            _buySoundKey = buySoundKey;
            // Refresh reads _researchStack and _mapEntityID, so both must be stored before it
            // runs.
            Refresh();

            _iconImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// playAnim is passed to the level indicators so a newly filled slot can pulse; every call
        /// in this class uses the default false.
        /// </summary>
        public void Refresh(bool playAnim = false)
        {
            int teamId = _adventureFacade.Teams.LocalTeamInControlId;
            _yourTurn = _adventureFacade.Teams.IsCurrentLocal;
            
            ResearchDefinition defToBuy = null;
            // Every bacteria detail lookup for the tooltip uses scaling level 1.
            BacteriaCasterInformation casterInfo = new BacteriaCasterInformation() {ScalingLevel = 1};

            List<ResearchStackDetails.TierInfo> tierInfos = new List<ResearchStackDetails.TierInfo>();
            List<ResearchDefinition> defs = _researchStack.Definitions;
            int ownedItems = 0;

            // Walks tiers in list order: owned tiers are counted and the first unowned one becomes
            // the tier to buy. Example: three tiers with only tier 0 owned give ownedItems 1 and
            // tier 1 as the next purchase.
            for (int i = 0; i < defs.Count; i++)
            {
                var def = defs[i];

                ResearchStackDetails.TierInfo tierInfo = new ResearchStackDetails.TierInfo()
                {
                    Tier = i,
                    Bacterias = def.Bacterias.Select(bac =>
                            _bacteriaLookup.GetDetails(bac.BacteriaType,
                                bac.DurationType, bac.DurationLength, casterInfo))
                        .Select(b => (IDetails) b).ToList(),
                    IsOwned = _adventureFacade.Research.HasGlobalResearch(def.ResearchType, teamId, false),
                    Definition = def
                };

                if (tierInfo.IsOwned)
                {
                    ownedItems += 1;
                }
                else if (defToBuy == null)
                {
                    defToBuy = def;
                    _researchToBuy = def.ResearchType;
                }

                tierInfos.Add(tierInfo);
            }


            _iconImage.Sprite = _researchStack.Icon;
            // Needs an unowned tier and a successful CanBuyResearch check for this map entity and
            // team; it is forced off below when the local team is not current.
            _canBuy = defToBuy != null &&
                      _adventureFacade.Commands.CanBuyResearch(_mapEntityID, defToBuy.ResearchType, teamId).success;
            
            if (!_yourTurn)
            {
                _canBuy = false;
            }

            // A negative id, including the -1 default, flags the building as missing in the
            // tooltip.
            _missingBuilding = _mapEntityID < 0;

            // Buyable stacks get the team color material on the icon background, tinted from the
            // nearest TeamColorController above this button; otherwise the material is cleared and
            // the sprite turns white.
            if (_canBuy)
            {
                _iconBackground.Material = _teamColorMaterial;
                _teamColorUINode.Color = GetComponentInParent<TeamColorController>().Color;
            }
            else
            {
                _iconBackground.Material = null;
                _iconBackground.SpriteColor = Color.white;
            }

            // Under gamepad input interactability is left as it is, so unbuyable buttons are not
            // disabled; HandleClicked still rejects them with a beep.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                _button.Interactable = _canBuy;
            }

            // The icon renders normally once any tier is owned or one can be bought, and with the
            // cannot-use material otherwise; both helpers also reset the sprite color to white.
            _iconImage.Material = (ownedItems > 0) || _canBuy ? GetWantedMaterial() : this.GetCannotUseMaterial();

            // Maxed out means no unowned tier remains.
            var isMaxed = defToBuy == null && !_canBuy;
            _maxedOutVisuals.SetActive(isMaxed);

            // One indicator is shown per tier and extras are hidden; the first ownedItems
            // indicators are filled, so 2 owned of 3 tiers fills indicators 0 and 1. Tiers beyond
            // the indicator count get none.
            for (int i = 0; i < _levelIndicators.Count; i++)
            {
                if (i < defs.Count)
                {
                    _levelIndicators[i].gameObject.SetActive(true);
                    _levelIndicators[i].SetAsActive(_canBuy);
                    _levelIndicators[i].SetFilled(i < ownedItems, playAnim);
                }
                else
                {
                    _levelIndicators[i].gameObject.SetActive(false);
                }
            }


            // Tooltip data for the button: the full tier list built above, the flags worked out
            // here and the local team's current resources.
            ResearchStackDetails d = new ResearchStackDetails()
            {
                Stack = _researchStack,
                TopIcon = researchTopIcon,
                NumOwned = ownedItems,
                MissingBuilding = _missingBuilding,
                CanBuy = _canBuy,
                MaxedOut = isMaxed,
                YourTurn = _yourTurn,
                AvailableResources = _adventureFacade.Teams.LocalTeamInControl.Resources,
                TierInfos = tierInfos
            };

            _button.SetDetails(d);
            
        }

        /// <summary>
        /// Returning null clears the icon's material override.
        /// </summary>
        private Material GetWantedMaterial()
        {
            _iconImage.SpriteColor = Color.white;
            return null;
        }

        private Material GetCannotUseMaterial()
        {
            _iconImage.SpriteColor = Color.white;
            return _cannotUseMaterial;
        }


        /// <summary>
        /// The highlight only fades in for buyable stacks; DOKill stops a running fade so the new
        /// one starts from the current alpha.
        /// </summary>
        private void HandleHoverEnter(IUIButton obj)
        {
            if (_canBuy)
            {
                _highlightImage.DOKill();
                _highlightImage.DOFade(0.2f, 0.1f);
            }
        }

        /// <summary>
        /// Fades out whether or not the stack is buyable, so a highlight left from an earlier
        /// buyable state is also cleared.
        /// </summary>
        private void HandleHoverExit(IUIButton obj)
        {
            _highlightImage.DOFade(0, 0.1f);
        }

        /// <summary>
        /// Runs when the click glow finishes its yoyo: fades the glow out and puts it back at x
        /// -110, opposite the +110 it slides to on click.
        /// </summary>
        private void removeGlow()
        {
            this._imageGlow.DOFade(0, 0.2f);
            this._imageGlow.GetComponent<RectTransform>().localPosition = new Vector3(-110, 0, 0);
        }

        private void HandleClicked()
        {
            // Unbuyable clicks, including on another team's turn, only beep and change no state.
            if (!_canBuy)
            {
                _soundManager.PostEvent("Common_NegativeBeep");
                return;
            }

            _highlightImage.DOKill();
            // Buy flash: fades in over 0.2s while scaling to 1.2 and back over two 0.3s yoyo
            // loops; the closing 0.5s fade starts after both, at 0.6s.
            _buyHighlightSeq = DOTween.Sequence();
            _buyHighlightSeq.Append(_buyHighlightImage.DOFade(1, 0.2f));
            _buyHighlightSeq.Join(_buyHighlightImage.GetComponent<RectTransform>().DOScale(1.2f, 0.3f)
                .SetEase(Ease.InOutQuad)
                .SetLoops(2, LoopType.Yoyo));
            _buyHighlightSeq.Append(_buyHighlightImage.DOFade(0, 0.5f));

            _buyHighlightSeq.Play();


            _imageGlow.DOFade(0.4f, 0.4f).SetLoops(2, LoopType.Yoyo).OnComplete(this.removeGlow);
            this._imageGlow.GetComponent<RectTransform>().DOLocalMoveX(110, 0.4f, false)
                .SetEase(Ease.InOutQuad);
            this._iconImage.GetComponent<RectTransform>().DOScale(1.1f, 0.15f).SetEase(Ease.InOutQuad)
                .SetLoops(2, LoopType.Yoyo);

            _soundManager.PostEvent(_buySoundKey);

            // The Refresh right after the callback re-reads ownership and affordability; resource
            // updates also call Refresh through HandleResourceUpdated.
            OnClicked?.SafeInvoke(this, _researchToBuy, _mapEntityID);
            Refresh();
        }


        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            RefreshSelectionVisuals(true);
        }

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            RefreshSelectionVisuals(false);
        }

        private void RefreshSelectionVisuals(bool selected)
        {
            // Selection sprites only change under gamepad input; under other modes the images keep
            // their current sprites.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                return;
            }

            for (int i = 0; i < _selectionImages.Length; i++)
            {
                // overrideSprite is set instead of sprite, so each image's own sprite field keeps
                // its default.
                _selectionImages[i].overrideSprite = selected ? _selectedSprite : _defaultSprites[i];
            }
        }
    }
}
