/*
 * Maps an adventure game mode to the localized game type label for a loading screen.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Adventure.AsyncOperations.Utils
{
    public static class LoadingScreenUtils
    {
        /// <summary>
        /// The mode is nullable. Null, or any mode other than the four listed, falls to the discard
        /// arm and returns an empty string without calling the localization handler.
        /// </summary>
        public static string GetGameTypeText(AdventureGameMode? mode, ILocalizationHandler localizationHandler)
        {
            // Each listed mode reads one fixed key under Common/LoadingMenu/GameType. For example,
            // HotSeat reads the Hotseat key.
            return mode switch
            {
                AdventureGameMode.Campaign => localizationHandler.GetText("Common/LoadingMenu/GameType/Campaign"),
                AdventureGameMode.Online => localizationHandler.GetText("Common/LoadingMenu/GameType/AdventureOnline"),
                AdventureGameMode.Single => localizationHandler.GetText("Common/LoadingMenu/GameType/Adventure"),
                AdventureGameMode.HotSeat => localizationHandler.GetText("Common/LoadingMenu/GameType/Hotseat"),
                _ => "",
            };
        }
    }
}
