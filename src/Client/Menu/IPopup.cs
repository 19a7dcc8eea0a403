using Zenject;
using System;
using System.Linq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Menu.Options;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.BugReporting;
using Fennelia.Utilities;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using _4_ServerSharedLayer;
using _8_UILayer.ClientView.Menu.Paus;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Options.AudioOptions;
using SongsOfConquest.Client.Menu.Options.OptionsToggle;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using UnityEngine.UI;
using TMPro;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Client.Battle.AsyncOperations;
using SongsOfConquest.Client.Game.AsyncOperations;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// The popups that every menu system can show.
    /// </summary>
    public interface IPopup
    {
        Async<AsyncResponse> ShowMessage(string header, string message, string button, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null);
        Async<AsyncResponse> AskQuestion(string header, string message, string positiveButton, string negativeButton, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null, TroopReference[] troops = null);
        Async<AsyncResponse> AskForInput(string header, string message, string positiveButton, string negativeButton, string inputTextPrepopulate = null, InputFieldContentType inputType = InputFieldContentType.Standard, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null);
    }
}
