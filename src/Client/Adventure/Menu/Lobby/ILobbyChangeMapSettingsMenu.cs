/*
 * Declares a menu whose Show returns an Async that yields MapSettings.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Lobby;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public interface ILobbyChangeMapSettingsMenu
    {
        Async<MapSettings> Show();
    }
}
