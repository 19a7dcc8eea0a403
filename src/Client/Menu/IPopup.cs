/*
 * Declares the three popups every menu system offers, each returning an Async that completes with
 * the player's response. Faction and team color indices default to -1 and the sound keys to null
 * when not given.
 */
using SongsOfConquest.Client.UI;
using Fennelia.Utilities;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// The popups that every menu system can show.
    /// </summary>
    public interface IPopup
    {
        Async<AsyncResponse> ShowMessage(string header, string message, string button, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null);
        /// <summary>
        /// Unlike ShowMessage, this takes a second, negative button and optional troops;
        /// AskForInput also takes prefilled text and the field's content type.
        /// </summary>
        Async<AsyncResponse> AskQuestion(string header, string message, string positiveButton, string negativeButton, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null, TroopReference[] troops = null);
        Async<AsyncResponse> AskForInput(string header, string message, string positiveButton, string negativeButton, string inputTextPrepopulate = null, InputFieldContentType inputType = InputFieldContentType.Standard, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null);
    }
}
