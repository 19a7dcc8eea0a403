/*
 * Shows a floating detail panel for one spell in the spellbook or quickbar. ShowSpell fades the
 * panel in and places it beside the hovered entry, or at a fixed gamepad anchor. It then fills in
 * the header, lore, tier frame, description, duration, the cast hint and the per-essence cost.
 * ShowSpell stores the spell in _spellDefinition first, and SetCastText, SetupCost and the income
 * helpers all read that field, so they depend on that order. Font-size changes arrive through the
 * manifest change handler and only affect how far the panel sits from the entry. Hide fades the
 * panel out and then deactivates it.
 */
namespace SongsOfConquest.Client.UI
{
	using Battle;
	using Common.Details;
	using Common.Gamestate;
	using Common.Gamestate.Facade;
	using Common.Localization;
	using Common.Spells;
	using Common.Utilities;
	using DG.Tweening;
	using Gamestate;
	using InputManagement;
	using Menu.Loading;
	using System;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.Serialization;
	using UnityEngine.UI;
	using Zenject;

	public class SpellbookSpellDetails : MonoBehaviour, IFontManifestChangeHandler
	{
		/// <summary>
		/// Set on show and cleared at the very start of Hide, even while the fade-out is still
		/// running, so callers can tell which spell the panel currently stands for.
		/// </summary>
		public ISpellDefinition ShownSpell { get; private set; }

		[Header("Header")]
		[SerializeField]
		private UITextMesh _headerText = default;
		[FormerlySerializedAs("_descriptionText")]
		[SerializeField]
		private UITextMesh _loreText = default;
		[SerializeField]
		private Image _colorableHeaderBackground = default;
		[SerializeField]
		private Image _spellIcon = default;

		[Header("Tier")]
		[SerializeField]
		private Image _iconFrame = default;
		[SerializeField]
		private Sprite[] _tierFrames = default;

		[Header("Cast")]
		[SerializeField]
		private UITextMesh _castText = default;

		[Header("Scaling")]
		[SerializeField]
		private GameObject _scalingContainer = default;

		[Header("Stacking")]
		[SerializeField]
		private GameObject _stackingContainer = default;

		[Header("Misc")]
		[SerializeField]
		private UITextMesh _tierHeader = default;
		[SerializeField]
		private UITextMesh _descriptionText = default;
		[SerializeField]
		private GameObject _durationContainer = default;
		[SerializeField]
		private UITextMesh _durationText = default;
		[SerializeField]
		private CanvasGroup _canvasGroup = default;

		[Header("Cost")]
		[SerializeField]
		private UITextMesh _orderCost = default;
		[SerializeField]
		private UITextMesh _destructionCost = default;
		[SerializeField]
		private UITextMesh _chaosCost = default;
		[SerializeField]
		private UITextMesh _creationCost = default;
		[SerializeField]
		private UITextMesh _arcanaCost = default;
		[SerializeField]
		private GameObject _orderContainer = default;
		[SerializeField]
		private GameObject _destructionContainer = default;
		[SerializeField]
		private GameObject _chaosContainer = default;
		[SerializeField]
		private GameObject _creationContainer = default;
		[SerializeField]
		private GameObject _arcanaContainer = default;

        [Inject]
        private ILocalizationHandler _localizationHandler = default;

        [Inject]
        private ISpellsLookup _spellsLookup = default;

        [Inject]
        private ISceneLoader _sceneLoader = default;

        [Inject]
        private IInputManager _inputManager = default;

        /// <summary>
        /// Optional because the panel can exist without an adventure facade; SetCastText only takes
        /// the adventure branch, and so only calls the income helpers, when this is non-null.
        /// </summary>
        [Inject(Optional = true)]
        private IClientAdventureFacade _adventureFacade = default;

        /// <summary>
        /// When absent, battle target checks yield false, so an affordable spell shows the
        /// no-target text.
        /// </summary>
        [Inject(Optional = true)]
        private IClientBattleFacade _battleFacade = default;

        /// <summary>
        /// Holds the same spell as ShownSpell but is not cleared by Hide; the cast-text and cost
        /// helpers read it.
        /// </summary>
        private ISpellDefinition _spellDefinition = default;

        private RectTransform _thisRectTransform = default;

        private IFontManifest _currentFontManifest;
        /// <summary>
        /// Cached so PositionDetails can widen the spacing for the large font size without
        /// reloading the manifest.
        /// </summary>
        private FontManifestSize _currentFontManifestSize;

        private void Awake()
        {
            _thisRectTransform = transform.GetComponent<RectTransform>();

            // Starting transparent means the first ShowSpell fade begins from nothing rather than
            // flashing at full opacity.
            _canvasGroup.alpha = 0f;

            _currentFontManifest = FontManifest.Load();
            _currentFontManifestSize = _currentFontManifest.GetSize();
        }

		private void OnEnable()
		{
			FontManifest.RegisterManifestChangeHandler(this, true);
		}

		private void OnDisable()
		{
			FontManifest.TryUnregisterManifestChangeHandler(this);
		}

		/// <summary>
		/// Only the cached size changes here; an already shown panel keeps its position until the
		/// next ShowSpell.
		/// </summary>
		public void OnFontManifestChanged(IFontManifest newManifest)
		{
			_currentFontManifest = newManifest;
			_currentFontManifestSize = _currentFontManifest.GetSize();
		}


        public void ShowSpell(ISpellDefinition spellDefinition, Transform spellTransform, ICommanderState commanderState, bool isCurrentTeamsTurn = true, RectTransform gamepadStaticLocation = null, bool isShownFromSpellBook = true)
        {
            ShownSpell = spellDefinition;

            // Killing running tweens stops a pending Hide fade, whose completion callback would
            // otherwise deactivate the panel just after it was shown again.
            _canvasGroup.DOKill();

            // Hide leaves the object inactive, so it has to be re-enabled before the fade-in can
            // be seen.
            gameObject.SetActive(true);

            _canvasGroup.alpha = 0f;
            _canvasGroup.DOFade(1f, 0.15f);

            PositionDetails(spellTransform, gamepadStaticLocation);

            _spellDefinition = spellDefinition;

            // Details are resolved for this commander, so CurrentTier reflects what this commander
            // has unlocked rather than a fixed tier.
            var spellDetails =
                _spellsLookup.GetDetails((SpellTypes)_spellDefinition.Id, commanderState);

            _spellIcon.sprite = _spellDefinition.Icon;

            _headerText.Text = $"{_localizationHandler.GetText(_spellDefinition.NameKey)} <hl>{spellDetails.CurrentTier}</hl>";

            _loreText.Text = _localizationHandler.GetText(_spellDefinition.DescriptionKey);

            _tierHeader.Text =
                $"{_localizationHandler.GetText("Spells/Spellbook/SpellDescriptionHeader")} ({_localizationHandler.GetText("Spells/Spellbook/SpellTierHeader", spellDetails.CurrentTier)})";

            // Maps tier to frame: tier 3 uses index 2, tier 1 index 0, and tier 0 or lower also
            // falls back to index 0.
            _iconFrame.sprite = _tierFrames[spellDetails.CurrentTier > 0 ? spellDetails.CurrentTier - 1 : 0];
            _iconFrame.SetNativeSize();

            _descriptionText.Text =
                spellDetails.GetLocalizedTierDescription(spellDetails.CurrentTier, _localizationHandler);

            _durationText.Text =
                spellDetails.GetLocalizedTierDurationDescription(spellDetails.CurrentTier, _localizationHandler);
            // Spells whose duration text comes back null or blank hide the whole duration row.
            _durationContainer.SetActive(!string.IsNullOrWhiteSpace(_durationText.Text));

            SetCastText(commanderState, isCurrentTeamsTurn, spellDetails.CurrentTier, isShownFromSpellBook);

            // Any spell costing more than one essence type gets the shared double colour;
            // otherwise the first cost entry decides, so Cost must hold at least one entry.
            _colorableHeaderBackground.color = _spellDefinition.Cost.Count > 1
                    ? ColorUtilities.EssenceColors.Double
                    : SpellbookSpellEntry.GetEssenceColor(_spellDefinition.Cost[0].Type);

            // The scaling row is never shown by this panel.
            _scalingContainer.SetActive(false);

            _stackingContainer.SetActive(
                ShouldShowStackingContainer(
                    spellDefinition,
                    spellDetails.CurrentTier,
                    commanderState.Level));

            SetupCost();
        }

        /// <summary>
        /// True only for the listed ally and enemy target types and only when the tier hits more
        /// than one target; for example, an Ally tier with 2 targets returns true, and with 1
        /// target false.
        /// </summary>
        private bool ShouldShowStackingContainer(ISpellDefinition spellDefinition, int currentTier, int commanderLevel)
        {
            var tier = spellDefinition.GetTier(currentTier);

            var target = tier.Target;
            return
                (target == SpellTargetType.Ally
                 || target == SpellTargetType.AdjacentEnemy
                 || target == SpellTargetType.Adjacent8Enemy
                 || target == SpellTargetType.Adjacent8EnemyLine
                 || target == SpellTargetType.Local8EnemyUnbounded
                 ) && tier.AmountOfTargets > 1;
        }

        /// <summary>
        /// Picks one of three messages. Outside the battle scene with an adventure facade, it
        /// reports income-based readiness. In battle off-turn, it explains the wait. Otherwise it
        /// checks the cost and targets. Green is used only when the spell is affordable and has a
        /// target.
        /// </summary>
        private void SetCastText(ICommanderState commanderState, bool isCurrentTeamsTurn, int currentTier, bool isShownFromSpellBook)
        {
            var castString = "";
            var color = FontColor.Neutral;

            // On the adventure map the check looks at income per turn, not stored essence, so the
            // text reports how many turns until the spell can be cast.
            if (_sceneLoader.Current != SceneType.Battle && _adventureFacade != null)
            {
                if (hasEssence(commanderState))
                {
                    castString =
                        _localizationHandler.GetText("Spells/Tooltip/Adventure/AvailableInTurns", castInNumTurns(commanderState)).ColorOrange();
                }
                else
                {
                    castString =
                        _localizationHandler.GetText("Spells/Tooltip/Adventure/NotAbleToCast");
                }
            }
            else if (!isCurrentTeamsTurn)
            {
                castString =
                    _localizationHandler.GetText("Spells/Tooltip/Battle/UnavailableReasonNotMyTurn");
            }
            else
            {
                var hasEnoughIncome = commanderState.EssenceWallet.CanAffordToCast(_spellDefinition, 1);

                if (hasEnoughIncome)
                {
                    // The tier passed in decides valid targets, while the instant-cast check below
                    // uses the commander's highest available tier instead.
                    var targetsAvailable = _battleFacade != null && SpellbookSpellEntry.HasAvailableTargets(
                        _battleFacade.Troops,
                        commanderState,
                        _spellDefinition.GetTier(currentTier));

                    color = FontColor.Green;

                    if (!targetsAvailable)
                    {
                        castString = _localizationHandler.GetText("Spells/Spellbook/NoTarget");
                        color = FontColor.Neutral;
                    }
                    else
                    {
                        if (_spellDefinition.GetHighestAvailableTier(commanderState).IsCastedInstantly())
                        {
                            castString =
                                $"{InputType.LeftMouseClickOrConfirm.GetTagForCurrentInputMode()} {_localizationHandler.GetText("Spells/Tooltip/Battle/ClickToInstantCast")}";
                        }
                        else
                        {
                            castString =
                                $"{InputType.LeftMouseClickOrConfirm.GetTagForCurrentInputMode()} {_localizationHandler.GetText("Spells/Tooltip/Battle/ClickToBeginCast")}";
                        }
                    }
                }
                else
                {
                    castString =
                        _localizationHandler.GetText("Spells/Tooltip/Battle/UnavailableReasonNoEssence");
                }
            }

            // Appended after every branch, so the quickbar hint appears on gamepad regardless of
            // castability, but only when opened from the spellbook.
            if (_inputManager.CurrentInputMode == InputMode.Gamepad
                && isShownFromSpellBook)
            {
                castString += $"\n{new InputType(InputActions.Gamepad.UIExtraButton1).GetTagForCurrentInputMode()}{_localizationHandler.GetText("Spells/Spellbook/AddToQuickbar")}";
            }

            _castText.Text = castString;
            _castText.FontColor = color;
        }

        private void SetupCost()
        {
            // Walks every EssenceType value; a value with no matching case reaches the default and
            // throws, so a new essence type needs its own case here.
            var essenceTypes = (EssenceType[])Enum.GetValues(typeof(EssenceType));

            for (int i = 0; i < essenceTypes.Length; i++)
            {
                var essenceType = essenceTypes[i];

                var containsEssence = _spellDefinition.Cost.Exists(x => x.Type == essenceType);
                // SingleOrDefault throws if the cost lists the same essence type twice.
                var cost = _spellDefinition.Cost.SingleOrDefault(x => x.Type == essenceType);

                switch (essenceType)
                {
                    case EssenceType.Order:
                        // The && short-circuits, so the default cost for a missing type is never
                        // read; a listed cost of 0 still sets the text but hides the container.
                        _orderContainer.SetActive(containsEssence && cost.Amount > 0);

                        if (containsEssence)
                        {
                            _orderCost.Text = cost.Amount.ToString();
                        }

                        break;
                    case EssenceType.Creation:
                        _creationContainer.SetActive(containsEssence && cost.Amount > 0);

                        if (containsEssence)
                        {
                            _creationCost.Text = cost.Amount.ToString();
                        }

                        break;
                    case EssenceType.Chaos:
                        _chaosContainer.SetActive(containsEssence && cost.Amount > 0);

                        if (containsEssence)
                        {
                            _chaosCost.Text = cost.Amount.ToString();
                        }

                        break;
                    case EssenceType.Arcana:
                        _arcanaContainer.SetActive(containsEssence && cost.Amount > 0);

                        if (containsEssence)
                        {
                            _arcanaCost.Text = cost.Amount.ToString();
                        }

                        break;
                    case EssenceType.Destruction:
                        _destructionContainer.SetActive(containsEssence && cost.Amount > 0);

                        if (containsEssence)
                        {
                            _destructionCost.Text = cost.Amount.ToString();
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void PositionDetails(Transform spellTransform, RectTransform gamepadStaticLocation)
        {
            // Only the mouse path below reads this, so a non-RectTransform source works only when
            // a gamepad anchor is supplied.
            var spellTransformRectTransform = spellTransform as RectTransform;

            // A static anchor copies position and pivot and skips all spacing and screen clamping.
            if (gamepadStaticLocation != null)
            {
                _thisRectTransform.position = gamepadStaticLocation.position;
                _thisRectTransform.pivot = gamepadStaticLocation.pivot;

                return;
            }

            // An entry in the left half of the screen puts the panel to its right, and vice versa.
            var isRightSide = spellTransform.position.x < Screen.width * 0.5f;

            var inputSize = _inputManager.CurrentInputMode == InputMode.Gamepad ? 1f : 0.5f;
            var extraSpacing = _inputManager.CurrentInputMode == InputMode.Gamepad ? 80f : 20f;

            if (_currentFontManifestSize == FontManifestSize.Large &&
                _inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                extraSpacing = 120f;
            }


            // Sizes are in a 2160-high reference space and scaled by the real screen height. For
            // example, a panel 800 wide and a 200-wide entry with a mouse give (400 + 100 + 20) /
            // 2160 × 1080 = 260 pixels of offset.
            var spacePerUnit = ((_thisRectTransform.sizeDelta.x * 0.5f) + (spellTransformRectTransform.rect.width * inputSize) + extraSpacing) / 2160;
            var pixelSpace = spacePerUnit * Screen.height;

            var pos = spellTransform.position;
            pos.x += isRightSide ? pixelSpace : -pixelSpace;

            // Half the panel height is converted to screen pixels the same way, for the vertical
            // clamp below.
            var halfHeight = (_thisRectTransform.sizeDelta.y * 0.5f) / 2160;
            var halfHeightPixels = halfHeight * Screen.height;

            var screenPadding = 60f;

            // When the panel would pass the top edge, it is pulled down to keep 60 pixels of
            // padding; when it would drop below the bottom, it is moved up so y equals exactly
            // half its height.
            if ((pos.y + halfHeightPixels + screenPadding) > Screen.height)
            {
                pos.y = Screen.height - halfHeightPixels - screenPadding;
            }
            else if ((pos.y - halfHeightPixels - screenPadding) < 0)
            {
                pos.y = 0 + halfHeightPixels;
            }

            _thisRectTransform.position = pos;
        }

        /// <summary>
        /// True only when every cost type has at least 1 total income per turn; the loop checks all
        /// entries without stopping early, and an empty cost list returns true.
        /// </summary>
        private bool hasEssence(ICommanderState commanderState)
        {
            var result = true;
            foreach (var cost in _spellDefinition.Cost)
            {
                if (_adventureFacade.Commanders.GetTotalEssenceIncome(commanderState.Id, cost.Type) < 1)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the slowest essence: for a cost of 10 order at 3 income, ceil(3.33) = 4 turns, and
        /// for 5 chaos at 5 income, 1 turn, giving 4. The result never drops below 1. It is only
        /// called after hasEssence passes, so income is at least 1.
        /// </summary>
        private float castInNumTurns(ICommanderState commanderState)
        {
            var result = 1f;
            foreach (var cost in _spellDefinition.Cost)
            {
                var income = _adventureFacade.Commanders.GetTotalEssenceIncome(commanderState.Id, cost.Type);
                var turnsToCast = System.Math.Ceiling((double)cost.Amount / income);

                result = Mathf.Max(result, (float)turnsToCast);
            }

            return result;
        }

        public void Hide()
        {
            ShownSpell = null;

            _canvasGroup.DOKill();
            // The object is deactivated only when the 0.1 second fade completes; a ShowSpell in
            // between kills this tween and its callback.
            _canvasGroup.DOFade(0f, 0.1f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
