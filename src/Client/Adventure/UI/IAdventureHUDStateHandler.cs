using System;

namespace SongsOfConquest.Client.Adventure.UI
{
    /// <summary>
    /// Used for the adventuring game mode
    /// </summary>
    public interface IAdventureHUDStateHandler
    {
        /// <summary>
        /// Hides the HUD
        /// </summary>
        void HideHUD();
        
        /// <summary>
        /// Hides all HUD elements except for the ones included in the param
        /// </summary>
        /// <param name="exceptions"></param>
        void HideAllExcept(params AdventureHUDElement[] exceptions);

        /// <summary>
        /// Hides the specified elements
        /// </summary>
        void HideHUDElements(params AdventureHUDElement[] objectsToHide);
        
        /// <summary>
        /// Shows the HUD
        /// </summary>
        void ShowHUD();

        /// <summary>
        /// Sets the HUD state based on the game state
        /// </summary>
        void SetHUDStateForLocalPlayer();

        /// <summary>
        /// Returns true if the HUD is visible
        /// </summary>
        bool IsVisible { get;}
        
        /// <summary>
        /// Receives a bool on each state change. Because this is a settable property, assigning
        /// with = replaces any existing subscriber, while += adds one.
        /// </summary>
        Action<bool> OnChangedState { get; set; }
    }
}
