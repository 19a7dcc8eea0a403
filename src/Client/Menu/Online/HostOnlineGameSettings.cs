/*
 * Carries the choices made for hosting an online game as a plain mutable class with public fields
 * and no behaviour. Nothing here validates or fills in values, so each field keeps its C# default
 * until a caller assigns it: null for the strings and references, false for the flag and the zero
 * value for the enums.
 */
using System;
using Bitwave.Platform.Steam;
using Cysharp.Threading.Tasks;
using Fennelia.Debugging.Log;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.GameSystems;
using SongsOfConquest.Client.GameSystems.Mods;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.IO;
using SongsOfConquest.Client.Menu.Online.Messages;
using SongsOfConquest.Client.Menu.Online.Systems;
using SongsOfConquest.Client.Menu.ScreenMessage.Windows;
using SongsOfConquest.Client.Multiplayer.Online.Configuration;
using SongsOfConquest.Client.Multiplayer.Online.GameLobby;
using SongsOfConquest.Client.Multiplayer.Online.Player;
using SongsOfConquest.Client.Multiplayer.Online.Registrants;
using SongsOfConquest.Client.Multiplayer.Online.Systems;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Online;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Multiplayer.Online.Systems;
using SongsOfConquest.Common.Serialization;
using SongsOfConquest.UI;
using SongsOfConquest.Utilities;
using SongsOfConquest.Utilities.SceneManagement;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Online
{
    public class HostOnlineGameSettings
    {
        public HostOnlineGameType Type;
        public string UniqueLobbyId;
        public string GameName;
        public GameMode GameMode;
        public bool GameIsInviteOnly;
        public NetworkRegion NetworkRegion;
        /// <summary>
        /// Stays null unless a caller assigns it, as does LoadedMetadata; nothing here requires the
        /// two to be set together.
        /// </summary>
        public AdventureState LoadedState;
        public SaveGameMetadata LoadedMetadata;
    }
}
