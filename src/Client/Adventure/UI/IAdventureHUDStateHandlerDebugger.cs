/*
 * Declares debug controls that hide or show the whole HUD, as forced variants, or a single
 * AdventureHUDElement.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    public interface IAdventureHUDStateHandlerDebugger
    {
        void HideHUDForced();
        void HideHUDElement(AdventureHUDElement element);
        void ShowHUDForced();
        void ShowHUDElement(AdventureHUDElement element);
    }
}
