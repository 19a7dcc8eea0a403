/*
 * Runs the adventure-map trade screen between two commanders. Open decides which commander sits on
 * the left from their map positions, binds each side's portrait, inventory, summaries, stats and
 * troop HUD to that commander's id, subscribes to facade, selection, button and input events,
 * pushes a selection layer, and returns an Async. Close reverses that setup, clears the summaries,
 * completes the Async once, resets the post-processing weight and disposes both inventories.
 * Starting a battle, the local team losing a map entity, a selection change, the background
 * closing or an inventory asking to close all lead to Close, while a gamepad troop submit closes
 * silently and opens the gamepad troop management menu.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Pool;
using DG.Tweening;

namespace SongsOfConquest.Client.Adventure.UI.Trading
{
public class TradingMenu : ITradingMenu, IDisposable
{
    /// <summary>
    /// Inspector-assigned references; the left and right groups mirror each other and are driven
    /// with the matching commander id.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public Transform TradingMenuTransform;

        [Header("Commander Left")]
        public CommanderHUDPortrait leftPortrait;
        public InventoryHUD leftInventory;
        public CommanderSheetSummary leftGearSummary;
        public CommanderStatsInfo leftStatsInfo;
        public CommanderSheetTroopSummary leftTroopSummary;
        public CommanderSheetTempEffectSummary leftTempSummary;
        public CommanderSheetModifierTabNavigation leftModifierTabs;
        public TroopHUD leftTroopHud;
        public UIButton leftMoveAllButton;
        public UISelectable leftTroopSelection;
        [Space]
        
        [Header("Commander Right")]
        public CommanderHUDPortrait rightPortrait;
        public InventoryHUD rightInventory;
        public CommanderSheetSummary rightGearSummary;
        public CommanderStatsInfo rightStatsInfo;
        public CommanderSheetTroopSummary rightTroopSummary;
        public CommanderSheetTempEffectSummary rightTempSummary;
        public CommanderSheetModifierTabNavigation rightModifierTabs;
        public TroopHUD rightTroopHud;
        public UIButton rightMoveAllButton;
        public UISelectable rightTroopSelection;
        [Space]
        
        [Header("Menu")]
        public AdventureMenuBackground background;
        public UISelectionLayer selectionLayer;
        public FactionUIController rightSideDecorationFactionController;
        public FactionUIController leftSideDecorationFactionController;
        public FactionUIController rightHeaderFactionController;
        public FactionUIController leftHeaderFactionController;
        public TeamColorController rightHeaderTeamColorController;
        public TeamColorController leftHeaderTeamColorController;
        public Volume PostProcessing;
    }

    private Settings _settings;
    private IClientAdventureFacade _facade;
    private IArtifactLookup _artifactLookup;
    private ISoundManager _soundManager;
    private readonly IInputManager _inputManager;
    private readonly IFactionLookup _factionLookup;
    private readonly ISelectionHandler _selectionHandler;
    private readonly GamepadTroopManagementMenu _gamepadTroopManagement;
    private readonly GamepadInventoryDragAndDrop _gamepadInventoryDragAndDrop;
    private readonly IUISelectionLayerStack _selectionLayerStack;
    private readonly IClientSettings _clientSettings;

    /// <summary>
    /// Set in Open and read by every handler; they are not cleared by Close, so
    /// HandleOpenGamepadTradeTroops can still use them after closing.
    /// </summary>
    private int _leftCommanderId;
    private int _rightCommanderId;
    /// <summary>
    /// Created at the end of Open and set back to null when Close completes it, so a repeated Close
    /// does not complete it twice.
    /// </summary>
    private Async _async;

    public TradingMenu(TradingMenu.Settings settings,
        [NotNull] IClientAdventureFacade facade,
        IArtifactLookup artifactLookup,
        ISoundManager soundManager,
        IInputManager inputManager,
        IFactionLookup factionLookup,
        GamepadTroopManagementMenu gamepadTroopManagement,
        GamepadInventoryDragAndDrop gamepadInventoryDragAndDrop,
        IUISelectionLayerStack selectionLayerStack,
        IClientSettings clientSettings,
        ISelectionHandler selectionHandler)
    {
        _settings = settings;
        _facade = facade;
        _artifactLookup = artifactLookup;
        _soundManager = soundManager;
        _inputManager = inputManager;
        _factionLookup = factionLookup;
        _gamepadTroopManagement = gamepadTroopManagement;
        _gamepadInventoryDragAndDrop = gamepadInventoryDragAndDrop;
        _selectionHandler = selectionHandler;
        _selectionLayerStack = selectionLayerStack;
        _clientSettings = clientSettings;
        // Subscribed once for the object's lifetime and removed only in Dispose, not in Close, so
        // it stays in place across repeated Open and Close cycles.
        _settings.background.OnClosed += HandleBackgroundClose;
    }

    /// <summary>
    /// The returned Async completes when Close runs, by any route.
    /// </summary>
    public Async Open(TradeInitiatedPayload payload)
    {
        // Fades the post-processing weight from 0 to 1 over 0.2 seconds. Close resets it to 0.
        DOTween.To(() => 0f, (x) => _settings.PostProcessing.weight = x, 1f, 0.2f)
            .SetTarget(_settings.PostProcessing);
        // Moving the transform to the first sibling makes Unity UI draw it behind the other
        // children of its parent.
        _settings.TradingMenuTransform.SetAsFirstSibling();
        _soundManager.PostEvent("Adventure_TradingOpen");
        
        var c1 = _facade.Commanders.Get(payload.TradingCommanderId);
        var c2 = _facade.Commanders.Get(payload.TradeTargetCommanderId);

        ICommanderState c;
        ICommanderState cr;

        // Left is c1 when it is further left in x, or otherwise higher in y. Example: c1 (3,5), c2
        // (7,5) puts c1 left; c1 (7,8), c2 (3,2) also puts c1 left through the y test; equal
        // positions put c2 left.
        if (c1.Position.x < c2.Position.x || c1.Position.y > c2.Position.y)
        {
            c = c1;
            cr = c2;
        }
        else
        {
            c = c2;
            cr = c1;
        }

        _leftCommanderId = c.Id;
        _rightCommanderId = cr.Id;

        // Close resets OnWantToClose to null rather than removing this handler with -=.
        _settings.leftInventory.OnWantToClose += Close;
        _settings.leftPortrait.SetCommander(c);
        _settings.leftInventory.SetOwner(_leftCommanderId);
        _settings.leftGearSummary.SetOwner(_leftCommanderId);
        _settings.leftTroopSummary.SetOwner(_leftCommanderId);
        _settings.leftTempSummary.SetOwner(_leftCommanderId);
        _settings.leftTroopHud.SetOwner(_leftCommanderId, TroopParentType.Commander, true);
        // Must run after both ids are assigned, because UpdateStats picks the panel by comparing
        // against them.
        UpdateStats(_leftCommanderId);

        _settings.rightInventory.OnWantToClose += Close;
        _settings.rightPortrait.SetCommander(cr);
        _settings.rightInventory.SetOwner(_rightCommanderId);
        _settings.rightGearSummary.SetOwner(_rightCommanderId);
        _settings.rightTroopSummary.SetOwner(_rightCommanderId);
        _settings.rightTempSummary.SetOwner(_rightCommanderId);
        _settings.rightTroopHud.SetOwner(_rightCommanderId, TroopParentType.Commander, true);
        UpdateStats(_rightCommanderId);

        _settings.background.AnimateEntry();

        // Each button is enabled only if a mass move in its direction is allowed;
        // HandleTroopsUpdated recomputes both after each troop change.
        _settings.leftMoveAllButton.Interactable = _facade.Commands.CanMassMoveTroops(TroopParentType.Commander,
            _leftCommanderId, TroopParentType.Commander, _rightCommanderId);
        _settings.rightMoveAllButton.Interactable = _facade.Commands.CanMassMoveTroops(TroopParentType.Commander,
            _rightCommanderId, TroopParentType.Commander, _leftCommanderId);
        // Every subscription from here to the submit handlers has a matching -= in Close.
        _facade.Commands.OnCommanderStatisticsChanged += HandleCommanderStatisticsChanged;
        _selectionHandler.OnCommanderChanged += HandleCommanderChanged;
        _selectionHandler.OnMapEntityChanged += HandleMapEntityChanged;
        _facade.Commands.OnTroopsUpdated += HandleTroopsUpdated;
        _facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
        _facade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;

        _settings.leftMoveAllButton.OnClicked += HandleLeftMoveAllButtonClicked;
        _settings.rightMoveAllButton.OnClicked += HandleRightMoveAllButtonClicked;

        _settings.leftTroopSelection.onSubmit += HandleLeftTroopsGotSubmit;
        _settings.rightTroopSelection.onSubmit += HandleRightTroopsGotSubmit;

        _settings.leftGearSummary.UpdateSummary();
        _settings.leftTroopSummary.UpdateSummary();
        _settings.leftTempSummary.UpdateSummary();

        _settings.rightGearSummary.UpdateSummary();
        _settings.rightTroopSummary.UpdateSummary();
        _settings.rightTempSummary.UpdateSummary();

        var leftFactionIndex = c.TeamFactionIndex;
        var leftTeamColor = _facade.Teams.Get(c.TeamId).Color;
        var rightFactionIndex = cr.TeamFactionIndex;
        var rightTeamColor = _facade.Teams.Get(cr.TeamId).Color;
        
        _settings.leftSideDecorationFactionController.SetFaction(leftFactionIndex);
        _settings.leftHeaderFactionController.SetFaction(leftFactionIndex);
        _settings.leftHeaderTeamColorController.Color = leftTeamColor;
        
        _settings.rightSideDecorationFactionController.SetFaction(rightFactionIndex);
        _settings.rightHeaderFactionController.SetFaction(rightFactionIndex);
        _settings.rightHeaderTeamColorController.Color = rightTeamColor;

        // Close pops this layer only if it is still on the stack.
        _selectionLayerStack.Push(_settings.selectionLayer);

        // Tab switching cycles the modifier tabs on both sides together through HandleSwitchTab.
        _inputManager.AddInputCallback(InputLevel.Menu,
            new ClickAxisCallback(InputActions.UI.SwitchTab, HandleSwitchTab));
        
        // The pooled list goes back to the pool when the using block ends, which happens after the
        // return statement inside it has been evaluated.
        using (CollectionPool<List<InventoryHUD>, InventoryHUD>.Get(out var list))
        {
            list.Add(_settings.leftInventory);
            list.Add(_settings.rightInventory);
            _gamepadInventoryDragAndDrop.Open(list, InputLevel.Menu1);
            
            // A new Async is created on every Open.
            _async = new Async();
            return _async;
        }
    }

    private void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
    {
        // Closes as soon as the turn data of the local team in control reports a battle.
        var trnData = _facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId);
        if (trnData.IsCurrentlyInBattle)
        {
            Close();
        }
    }

    private void HandleMapEntityClaimed(OnMapEntityClaimedPayload claimedPayload)
    {
        // Any claim that takes an entity away from the local team in control closes the menu,
        // whichever entity it was.
        if (claimedPayload.PreviousOwnerTeamId == _facade.Teams.LocalTeamInControlId)
        {
            Close();
        }
    }

    /// <summary>
    /// Ids matching neither side are ignored. The left side is checked first, so if both ids were
    /// equal only the left panel would update.
    /// </summary>
    private void UpdateStats(int commanderId)
    {
        if (commanderId == _leftCommanderId)
        {
            SetStats(_settings.leftStatsInfo, _leftCommanderId);
            return;
        }

        if (commanderId == _rightCommanderId)
        {
            SetStats(_settings.rightStatsInfo, _rightCommanderId);
        }
    }

    /// <summary>
    /// The commander is fetched even when statsInfo is null; only the panel update is skipped.
    /// </summary>
    private void SetStats(CommanderStatsInfo statsInfo, int commanderId)
    {
        var commander = _facade.Commanders.Get(commanderId);
        if (statsInfo != null)
            statsInfo.SetInfo(commander, _facade, _factionLookup, false, FontColor.White);
    }

    private void HandleCommanderStatisticsChanged(int commanderId)
    {
        UpdateStats(commanderId);
    }

    /// <summary>
    /// Public entry point that exchanges troops between the two commanders, passing left first and
    /// right second.
    /// </summary>
    public void HandleSwapButtonClicked()
    {
        _facade.Commands.SwapTroops(_leftCommanderId, _rightCommanderId);
    }

    private void HandleLeftMoveAllButtonClicked()
    {
        _facade.Commands.MassMoveTroops(TroopParentType.Commander, _leftCommanderId, TroopParentType.Commander, _rightCommanderId);
    }

    private void HandleRightMoveAllButtonClicked()
    {
        _facade.Commands.MassMoveTroops(TroopParentType.Commander, _rightCommanderId, TroopParentType.Commander,
            _leftCommanderId);
    }

    /// <summary>
    /// Both submit handlers lead to the same gamepad troop screen, whichever side was submitted.
    /// </summary>
    private void HandleLeftTroopsGotSubmit()
    {
        HandleOpenGamepadTradeTroops();
    }
    
    private void HandleRightTroopsGotSubmit()
    {
        HandleOpenGamepadTradeTroops();
    }

    private void HandleOpenGamepadTradeTroops()
    {
        // Closing first, without sound, tears down this menu's subscriptions, selection layer and
        // Async before the gamepad menu takes over. The ids are still valid afterwards because
        // Close does not reset them.
        Close(false);
        var leftData = new TroopParentData(TroopParentType.Commander, _leftCommanderId);
        var rightData = new TroopParentData(TroopParentType.Commander, _rightCommanderId);
        _gamepadTroopManagement.Show(leftData, rightData, default);
    }
    
    /// <summary>
    /// The same direction is applied to both sides, right first, so the two tab bars stay in step.
    /// </summary>
    private void HandleSwitchTab(int direction)
    {
        _settings.rightModifierTabs.CycleActiveTab(direction);
        _settings.leftModifierTabs.CycleActiveTab(direction);
    }

    private void HandleBackgroundClose()
    {
        Close();
    }

    /// <summary>
    /// Any change of the selected commander or map entity ends the trade.
    /// </summary>
    private void HandleCommanderChanged(CommanderChangedPayload payload)
    {
        Close();
    }
    
    private void HandleMapEntityChanged(MapEntityChangedPayload obj)
    {
        Close();
    }

    /// <summary>
    /// Reacts to every troop update without filtering by commander: both portraits are refreshed
    /// and both move-all buttons re-evaluated.
    /// </summary>
    private void HandleTroopsUpdated(OnTroopsUpdatedPayload a)
    {
        _settings.leftPortrait.SetCommander(_facade.Commanders.Get(_leftCommanderId));
        _settings.rightPortrait.SetCommander(_facade.Commanders.Get(_rightCommanderId));

        _settings.leftMoveAllButton.Interactable = _facade.Commands.CanMassMoveTroops(TroopParentType.Commander,
            _leftCommanderId, TroopParentType.Commander, _rightCommanderId);
        _settings.rightMoveAllButton.Interactable = _facade.Commands.CanMassMoveTroops(TroopParentType.Commander,
            _rightCommanderId, TroopParentType.Commander, _leftCommanderId);
    }

    /// <summary>
    /// Parameterless overload used as the event target, so each close triggered by an event plays
    /// the close sound.
    /// </summary>
    private void Close()
    {
        Close(playSound: true);
    }

    /// <summary>
    /// Can run more than once. The layer pop is guarded, the Async is completed only once, and
    /// removing a handler that is no longer subscribed does nothing in C#.
    /// </summary>
    public void Close(bool playSound = true)
    {
        if (playSound) _soundManager.PostEvent("Adventure_TradingClose");

        if (_selectionLayerStack.IsLayerOnStack(_settings.selectionLayer))
        {
            _selectionLayerStack.Pop(_settings.selectionLayer);
        }

        _gamepadInventoryDragAndDrop.Close();

        _facade.Commands.OnCommanderStatisticsChanged -= HandleCommanderStatisticsChanged;
        _selectionHandler.OnCommanderChanged -= HandleCommanderChanged;
        _selectionHandler.OnMapEntityChanged -= HandleMapEntityChanged;
        _facade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;
        _facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
        _facade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;

        _settings.leftMoveAllButton.OnClicked -= HandleLeftMoveAllButtonClicked;
        _settings.rightMoveAllButton.OnClicked -= HandleRightMoveAllButtonClicked;

        _settings.leftTroopSelection.onSubmit -= HandleLeftTroopsGotSubmit;
        _settings.rightTroopSelection.onSubmit -= HandleRightTroopsGotSubmit;

        _inputManager.Unregister(this);

        _settings.leftTroopSummary.ClearSummary();
        _settings.leftTempSummary.ClearSummary();
        _settings.leftGearSummary.ClearSummary();

        _settings.rightTroopSummary.ClearSummary();
        _settings.rightTempSummary.ClearSummary();
        _settings.rightGearSummary.ClearSummary();
        
        if (_async != null)
        {
            // The field is cleared before Complete so that if completion leads back into Close,
            // the same Async is not completed again.
            var a = _async;
            _async = null;
            a.Complete();
        }
        
        _settings.background.Close(false);
        // Killing the tween targeted at the volume stops an unfinished fade-in from overwriting
        // the reset weight of 0.
        DOTween.Kill(_settings.PostProcessing);
        _settings.PostProcessing.weight = 0f;

        // Disposing the inventories and nulling OnWantToClose drops the Close handlers that Open
        // added.
        _settings.leftInventory.Dispose();
        _settings.leftInventory.OnWantToClose = null;
        _settings.rightInventory.Dispose();
        _settings.rightInventory.OnWantToClose = null;
    }

    /// <summary>
    /// Removes only the background subscription made in the constructor; it does not close a menu
    /// that is still open.
    /// </summary>
    public void Dispose()
    {
        _settings.background.OnClosed -= HandleBackgroundClose;
    }
}
}
