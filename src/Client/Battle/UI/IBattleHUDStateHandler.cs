using System;

namespace SongsOfConquest.Client.Battle.UI
{
    /// <summary>
    /// HUD parts that HideAllExcept can keep visible.
    /// </summary>
    public enum BattleHUDElement
    {
        AttackingCommander,
        DefendingCommander,
        GameLog,
        Queue,
        OptionButtons,
        Notification,
        Spells,
        BattleOverlay,
        EndTurn,
        
        /// <summary>
        /// One auto-battle toggle for each side.
        /// </summary>
        AttackerAIAutoBattle,
        DefenderAIAutoBattle
    }

    public interface IBattleHUDStateHandler
    {
        /// <summary>
        /// Raised when the gamepad selection state of the HUD changes.
        /// </summary>
        event Action<BattleHUDGamepadSelectionState> OnSelectionStateChanged;
        void HideHUD();
        /// <summary>
        /// Hides every element except those listed; with no arguments it hides them all.
        /// </summary>
        void HideAllExcept(params BattleHUDElement[] exceptions);

        void ShowHUD();

        BattleHUDGamepadSelectionState CurrentState { get; }
    }

    /// <summary>
    /// Used to show or hide elements of the HUD programmatically (rather than them being
    /// handled by the BattleHUDStateHandler).
    /// </summary>
    public interface IBattleHUDStateHandlerDebugger
    {
        /// <summary>
        /// The Forced variants skip the state handler's own rules.
        /// </summary>
        void HideHUDForced();
        void HideHUDElement(BattleHUDElement element);

        void ShowHUDForced();
        void ShowHUDElement(BattleHUDElement element);
    }
}
