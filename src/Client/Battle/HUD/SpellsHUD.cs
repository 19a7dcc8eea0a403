/*
 * Drives one side's battle spell HUD: the spellbook button, the quickbar, the affordable-spell
 * counter and the slide-in container used for casting. Initialize resolves the team and commander
 * for the side chosen in Settings, wires handlers to the spellbook, quickbar, battle command
 * callbacks and HUD signals, and registers the HUD with the state handler; Dispose unwires them. A
 * cast runs through HandleBeginSpellCast, which hides the container and shows the cancel button,
 * then back through HandleCancelCast when the cast completes or is cancelled. The isOpen flag
 * links the open, toggle and close paths, and Tick gates interaction every frame on the command
 * waiter and the input mode.
 */
namespace SongsOfConquest.Client.Battle.HUD
{
    using System;
    using DG.Tweening;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Common.Battle.Facade;
    using SongsOfConquest.Common.Gamestate.Facade;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Common.Spells;
    using UnityEngine;
    using Client.InputManagement;
    using Common.Localization;
    using Client.UI;
    using Client.Menu;
    using Zenject;
    using Client.InputManagement.Icons;
    using Client.Battle.UI;
    using Client.Settings;

    /// <summary>
    /// There is one instance per side, picked by Settings.IsAttacker. Zenject calls Initialize
    /// after construction, Tick each frame and Dispose on teardown.
    /// </summary>
    public class SpellsHUD : IInitializable, IDisposable, ITickable
    {
        /// <summary>
        /// Serializable so Unity can fill it from the inspector. IsAttacker selects the team and
        /// commander this HUD serves, and which way the container slides when hidden.
        /// </summary>
        [Serializable]
        public class Settings
        {
            [Header("Local references")]
            public bool IsAttacker;
            public UITransform Container;
            public UITransform SpellcastingContainer;
            public UIButton SpellbookButton;
            public UIButton CancelSpellButton;
            public Quickbar Quickbar;
            public UITextMesh SpellAmount;
            public GameObject SpellAmountContainer;
            public CanvasGroup CanvasGroup;

            [Header("Scene references")]
            public UIButton SpellbookUIBlockerButton;
            public BattleSpellTargetInstruction TargetInstruction;
            public SpellBook SpellBook;
            public InputIcon HotkeyInputIcon;
        }

        public UIButton SpellbookButton => settings.SpellbookButton;
        public Quickbar Quickbar => settings.Quickbar;

        private IClientBattleFacade clientBattleFacade;
        /// <summary>
        /// True between ShowSpellbook and CloseSpellbook. TryCloseSpellbook and the single-player
        /// toggle read it.
        /// </summary>
        private bool isOpen;
        private ICommanderState thisCommander;
        private Settings settings;
        private BattleHudSignals battleHudSignals;
        private ITeamState thisTeam;
        private IInputManager inputManager;
        private IWielderLookup wielderLookup;
        private ISpellsLookup spellsLookup;
        private ICommandWaiter commandWaiter;
        private ITutorialManager tutorialManager;
        private readonly ILocalizationHandler localizationHandler;
        private RectTransform rectTransform;
        /// <summary>
        /// True when either side is neither local nor AI-controlled. It is computed once in
        /// Initialize and changes how ShowSpellbook and HandleNewTurn behave.
        /// </summary>
        private bool isMultiPlayer;
        private BattleHUDStateHandler hudStateHandler;
        private IClientSettings clientSettings;




        [Inject]
        public SpellsHUD(
            Settings settings,
            IClientBattleFacade battleFacade,
            BattleHudSignals battleHudSignals,
            IInputManager inputManager,
            IWielderLookup wielderLookup,
            ISpellsLookup spellsLookup,
            ICommandWaiter commandWaiter,
            ITutorialManager tutorialManager,
            ILocalizationHandler localizationHandler,
            BattleHUDStateHandler hudStateHandler,
            IClientSettings clientSettings)
        {
            this.clientBattleFacade = battleFacade;
            this.settings = settings;
            this.battleHudSignals = battleHudSignals;
            this.inputManager = inputManager;
            this.wielderLookup = wielderLookup;
            this.spellsLookup = spellsLookup;
            this.commandWaiter = commandWaiter;
            this.tutorialManager = tutorialManager;
            this.localizationHandler = localizationHandler;
            this.hudStateHandler = hudStateHandler;
            this.clientSettings = clientSettings;
        }

        public void Initialize()
        {
            // Cached before ToggleSpellContainer runs below, since both the slide tween and the
            // hidden offset use it.
            rectTransform = settings.SpellcastingContainer.GetComponent<RectTransform>();

            thisTeam = settings.IsAttacker ? clientBattleFacade.Teams.AttackingTeam : clientBattleFacade.Teams.DefendingTeam;
            thisCommander = settings.IsAttacker ? clientBattleFacade.Commanders.Attacker : clientBattleFacade.Commanders.Defender;
            // The root container is active only for a local side whose AI mode is None.
            settings.Container.Active = (clientBattleFacade.Teams.GetIsLocal(thisTeam.Id) && (thisTeam.AiMode == AiMode.None));
            settings.Quickbar.SetOwner(thisCommander);
            
            // The silent close runs before the siege check, so the spellbook starts hidden even
            // when this method returns early.
            CloseSpellbook(true);

            var commaderUsage = wielderLookup.Get(thisCommander.Reference).Usage;


            // A commander with any of these three usages gets no spell HUD: the container is
            // hidden and no handler is wired.
            if(commaderUsage == CommanderUsageType.SiegeBallista || commaderUsage == CommanderUsageType.SiegeCatapult || commaderUsage == CommanderUsageType.SiegeBallonCatapult)
            {
                settings.Container.gameObject.SetActive(false);
                return;
            }

            settings.SpellbookButton.OnClicked += HandleClickedSpellbook;

            settings.SpellBook.OnQuickbarUpdated += HandleQuickbarUpdated;
            settings.SpellBook.OnCastSpell += HandleBeginSpellCast;
            settings.SpellBook.OnRequestClose += HandleRequestClose;
            settings.Quickbar.OnCastSpell += HandleBeginSpellCast;
            // These command callbacks are combined by hand with Delegate.Combine. Dispose removes
            // them with Delegate.Remove, which matches a new delegate instance because delegate
            // equality compares target and method.
            clientBattleFacade.Commands.OnNewTurn = (Action<OnNewTurnPayload>)Delegate.Combine(
                clientBattleFacade.Commands.OnNewTurn,
                new Action<OnNewTurnPayload>(HandleNewTurn));
            clientBattleFacade.Commands.OnSpellCasted = (Action<SpellCastResponse>)Delegate.Combine(
                clientBattleFacade.Commands.OnSpellCasted,
                new Action<SpellCastResponse>(HandleSpellCasted));
            clientBattleFacade.Commands.OnEssenceWalletChanged = (Action<OnEssenceWalletChangedPayload>)Delegate.Combine(
                clientBattleFacade.Commands.OnEssenceWalletChanged,
                new Action<OnEssenceWalletChangedPayload>(HandleWalletChanged));

            settings.SpellbookUIBlockerButton.OnClicked += HandleBackgroundButtonClicked;

            battleHudSignals.OnRequestTargetInstruction += HandleTargetInstructionRequest;
            battleHudSignals.OnControllerCancelCast += HandleCancelCast;
            battleHudSignals.OnSpellbookCancelCast += HandleCancelCast;
            battleHudSignals.OnBeginAbilityTargeting += HandleBeginAbilityTargeting;
            battleHudSignals.OnEndAbilityTargeting += HandleEndAbilityTargeting;

            // The tooltip shows the localized label with the bound ToggleSpellBook button
            // appended.
            settings.SpellbookButton.Tooltip.Text = inputManager.AppendMappedButtonName(localizationHandler.GetText("Common/HUD/SpellbookButton"), InputActions.Common.ToggleSpellBook);
            settings.CancelSpellButton.OnClicked += HandleCancelClicked;
            settings.CancelSpellButton.Active = false;

            // The container starts in view only for a local, non-neutral side; otherwise it is
            // tweened off-screen.
            bool show = clientBattleFacade.Teams.GetIsLocal(thisTeam.Id) && !thisTeam.GetIsNeutral();
            ToggleSpellContainer(show);
            // Seeds the affordable-spell counter and the quickbar. The payload is never read, so
            // null is accepted.
            HandleWalletChanged(null);


            isMultiPlayer =
                (!clientBattleFacade.Teams.GetIsLocal(clientBattleFacade.Teams.AttackingTeam.Id) && !clientBattleFacade.Teams.AttackingTeam.IsAiPlayer()) ||
                (!clientBattleFacade.Teams.GetIsLocal(clientBattleFacade.Teams.DefendingTeam.Id) && !clientBattleFacade.Teams.DefendingTeam.IsAiPlayer());

            // Registration lets the HUD state handler reach each side's HUD. Dispose clears a slot
            // only if it still points to this instance.
            if (settings.IsAttacker)
            {
                hudStateHandler.AttackerSpellsHUD = this;
            }
            else
            {
                hudStateHandler.DefenderSpellsHUD = this;
            }
        }

        public void Dispose()
        {
            settings.SpellbookButton.OnClicked -= HandleClickedSpellbook;

            settings.SpellBook.OnQuickbarUpdated -= HandleQuickbarUpdated;
            settings.SpellBook.OnCastSpell -= HandleBeginSpellCast;
            settings.SpellBook.OnRequestClose -= HandleRequestClose;
            settings.Quickbar.OnCastSpell -= HandleBeginSpellCast;

            clientBattleFacade.Commands.OnNewTurn = (Action<OnNewTurnPayload>)Delegate.Remove(
                clientBattleFacade.Commands.OnNewTurn,
                new Action<OnNewTurnPayload>(HandleNewTurn));

            clientBattleFacade.Commands.OnSpellCasted = (Action<SpellCastResponse>)Delegate.Remove(
               clientBattleFacade.Commands.OnSpellCasted,
               new Action<SpellCastResponse>(HandleSpellCasted));
            settings.SpellbookUIBlockerButton.OnClicked -= HandleBackgroundButtonClicked;

            clientBattleFacade.Commands.OnEssenceWalletChanged = (Action<OnEssenceWalletChangedPayload>)Delegate.Remove(
                clientBattleFacade.Commands.OnEssenceWalletChanged,
                new Action<OnEssenceWalletChangedPayload>(HandleWalletChanged));

            battleHudSignals.OnRequestTargetInstruction -= HandleTargetInstructionRequest;
            battleHudSignals.OnControllerCancelCast -= HandleCancelCast;
            battleHudSignals.OnSpellbookCancelCast -= HandleCancelCast;
            settings.CancelSpellButton.OnClicked -= HandleCancelClicked;
            battleHudSignals.OnBeginAbilityTargeting -= HandleBeginAbilityTargeting;
            battleHudSignals.OnEndAbilityTargeting -= HandleEndAbilityTargeting;

            inputManager.Unregister(this);

            if (hudStateHandler.AttackerSpellsHUD == this)
            {
                hudStateHandler.AttackerSpellsHUD = null;
            }
            if (hudStateHandler.DefenderSpellsHUD == this)
            {
                hudStateHandler.DefenderSpellsHUD = null;
            }
        }

        /// <summary>
        /// Counts each spell definition that the commander's wallet CanAffordToCast with argument
        /// 1, shows that count on the badge and hides the badge at zero. For example, 3 affordable
        /// spells set the text to 3 and show the badge. If, in addition, the current team is local,
        /// the team in control has AiMode.None and the current commander is level 2 or higher, the
        /// Essence tutorial is requested.
        /// </summary>
        private void HandleWalletChanged(OnEssenceWalletChangedPayload payload)
        {
            int figureOutNumerOfValidSpellsDefinitionsTheyCanCastUsingTheAmountOfEssenceInTheirWallet = 0;
            foreach (var spellData in spellsLookup.GetAllSpellDefinitions())
            {
                if (thisCommander.EssenceWallet.CanAffordToCast(spellData, 1))
                {
                    figureOutNumerOfValidSpellsDefinitionsTheyCanCastUsingTheAmountOfEssenceInTheirWallet += 1;
                }
            }



            settings.SpellAmount.Text = figureOutNumerOfValidSpellsDefinitionsTheyCanCastUsingTheAmountOfEssenceInTheirWallet.ToString();
            settings.SpellAmountContainer.SetActive(figureOutNumerOfValidSpellsDefinitionsTheyCanCastUsingTheAmountOfEssenceInTheirWallet > 0);
            settings.Quickbar.UpdateQuickbar();

            if (figureOutNumerOfValidSpellsDefinitionsTheyCanCastUsingTheAmountOfEssenceInTheirWallet >= 3 && clientBattleFacade.Teams.IsCurrentLocal)
            {
                if (clientBattleFacade.Teams.Get(clientBattleFacade.Teams.LocalTeamIdInControl)?.AiMode == AiMode.None && clientBattleFacade.Commanders.Current.Level >= 2)
                {
                    tutorialManager.ShowTutorial(TutorialType.Essence, false);
                }
            }
        }

        private void HandleExitMenu()
        {
            CloseSpellbook(false);
        }

        private void HandleCancelClicked()
        {
            // Raises the same signal the spellbook uses, so HandleCancelCast, which is subscribed
            // to it, resets the buttons.
            battleHudSignals.OnSpellbookCancelCast?.SafeInvoke();
        }

        private void HandleTargetInstructionRequest(ISpellDefinition spell, string textToDraw)
        {
            settings.TargetInstruction.ShowInstruction(spell, textToDraw);
        }

        /// <summary>
        /// Reached from both the spellbook and the quickbar. It is ignored unless this HUD's team
        /// is the current team, compared by reference. It hides the casting container, shows cancel
        /// and closes the book silently. It then raises OnBeginCast and marks the Essence tutorial
        /// as shown.
        /// </summary>
        private void HandleBeginSpellCast(ISpellDefinition spellDefinition)
        {
            if (thisTeam != clientBattleFacade.Teams.Current) { return; }
                settings.SpellcastingContainer.Active = false;
            settings.CancelSpellButton.Active = true;

            CloseSpellbook(true);

            battleHudSignals.OnBeginCast?.SafeInvoke(spellDefinition);
            tutorialManager.MarkAsShown(TutorialType.Essence);
        }

        private void HandleBackgroundButtonClicked()
        {
            CloseSpellbook(false);
        }

        private void HandleRequestClose()
        {
            CloseSpellbook(false);
        }

        /// <summary>
        /// In multiplayer, an open spellbook is closed at the turn change and the container is
        /// forced into view, skipping the turn-based visibility below. Otherwise the container
        /// shows only when this team is current, the current team is local and this team is not
        /// neutral.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            if (isMultiPlayer)
            {
                var didCloseSpellbook = TryCloseSpellbook();
                if (didCloseSpellbook)
                {
                    ToggleSpellContainer(true);
                    return;
                }
            }

            bool show = clientBattleFacade.Teams.Current == thisTeam && clientBattleFacade.Teams.IsCurrentLocal && !thisTeam.GetIsNeutral();
            ToggleSpellContainer(show);
            settings.Quickbar.UpdateQuickbar();
        }

        private bool _spellContainerShowing = false;
        /// <summary>
        /// Tweens the container's anchored X over 0.15 seconds. 0 is the shown position; hiding
        /// slides the container one rect width outward, left for the attacker and right for the
        /// defender. With a rect 300 wide, the attacker goes to -300 and the defender to +300. The
        /// flag is set at once, before the tween ends, so Tick sees the new state immediately.
        /// </summary>
        private void ToggleSpellContainer(bool show)
        {
            float duration = 0.15f;
            _spellContainerShowing = show;

            if (show)
            {
                rectTransform.DOAnchorPosX(0, duration);
            }
            else
            {
                float offsetPosition = settings.IsAttacker ? -rectTransform.rect.width : rectTransform.rect.width;
                rectTransform.DOAnchorPosX(offsetPosition, duration);
            }
        }

        /// <summary>
        /// Closes the book and returns true only if it was open. A false result leaves all state
        /// untouched.
        /// </summary>
        private bool TryCloseSpellbook()
        {
            var returnValue = false;
            if (isOpen)
            {
                returnValue = true;
                CloseSpellbook(false);
            }

            return returnValue;
        }


        private void HandleClickedSpellbook()
        {
            ShowSpellbook();
        }

        /// <summary>
        /// Forwards quickbar edits to the battle commands only for this HUD's commander. Updates
        /// tagged with another commander id are dropped.
        /// </summary>
        private void HandleQuickbarUpdated(int commanderId, int[] quickbar)
        {
            if (commanderId == thisCommander.Id)
            {
                clientBattleFacade.Commands.UpdateSpellbookQuickbar(commanderId, quickbar);
            }
        }

        /// <summary>
        /// In multiplayer it always opens this side's commander's book, even off-turn. In single
        /// player it acts only on this team's turn and toggles: an open book is closed and a closed
        /// one is opened.
        /// </summary>
        public void ShowSpellbook()
        {
            if (isMultiPlayer)
            {
                ShowSpellbook(settings.IsAttacker ? clientBattleFacade.Commanders.Attacker : clientBattleFacade.Commanders.Defender);
            }
            else
            {
                // in single player mode this shows the spellbook of the team currently in control
                if (clientBattleFacade.Teams.Current.Id == thisTeam.Id)
                {
                    if (!TryCloseSpellbook())
                    {
                        ShowSpellbook(
                            settings.IsAttacker ? clientBattleFacade.Commanders.Attacker : clientBattleFacade.Commanders.Defender);
                    }
                }
            }
        }

        /// <summary>
        /// Notifies the state handler first, then activates the blocker button, whose clicks close
        /// the book via HandleBackgroundButtonClicked. Whether the current team is local is passed
        /// to Show as its third argument.
        /// </summary>
        private void ShowSpellbook(ICommanderState commanderState)
        {
            hudStateHandler.OnWillShowSpellbook();

            this.settings.SpellbookUIBlockerButton.gameObject.SetActive(true);
            isOpen = true;
            this.settings.SpellBook.gameObject.SetActive(true);
            settings.SpellBook.Show(commanderState, true, clientBattleFacade.Teams.IsCurrentLocal);
            battleHudSignals.OnSpellbookOpen?.SafeInvoke();
        }

        /// <summary>
        /// Every close path runs through here, including Initialize and cast start, which pass
        /// silentClose true. It always raises OnSpellbookClosed and refreshes the quickbar, even
        /// when the book was already closed.
        /// </summary>
        private void CloseSpellbook(bool silentClose = false)
        {
            isOpen = false;
            settings.SpellBook.Close(silentClose);
            this.settings.SpellBook.gameObject.SetActive(false);
            this.settings.SpellbookUIBlockerButton.gameObject.SetActive(false);
            battleHudSignals.OnSpellbookClosed?.SafeInvoke();
            settings.Quickbar.UpdateQuickbar();
        }

        /// <summary>
        /// A finished cast reuses the cancel path to restore the buttons and hide the target
        /// instruction.
        /// </summary>
        private void HandleSpellCasted(SpellCastResponse response)
        {
            HandleCancelCast();
            settings.Quickbar.UpdateQuickbar();
        }

        private void HandleCancelCast()
        {
            settings.CancelSpellButton.Active = false;
            settings.SpellcastingContainer.Active = true;
            settings.TargetInstruction.Hide();
        }

        /// <summary>
        /// Troop ability targeting hides both the casting container and the cancel button.
        /// HandleEndAbilityTargeting restores the container through HandleCancelCast whether or not
        /// the ability was used.
        /// </summary>
        private void HandleBeginAbilityTargeting(TroopAbilityTargeting obj)
        {
            settings.CancelSpellButton.Active = false;
            settings.SpellcastingContainer.Active = false;
            settings.TargetInstruction.Hide();
        }

        private void HandleEndAbilityTargeting(bool abilityUsed)
        {
            HandleCancelCast();
        }

        /// <summary>
        /// Input is blocked while a command is pending. In controller mode it is also blocked while
        /// the container is slid away. For example, controller mode with nothing pending and the
        /// container hidden gives false, while any other mode with nothing pending gives true.
        /// </summary>
        public void Tick()
        {
            settings.CanvasGroup.interactable = !commandWaiter.IsWaiting && (inputManager.CurrentInputMode != InputMode.Controller || _spellContainerShowing);
        }
    }
}
