/*
 * Declares one asynchronous step that builds an adventure game from a network game, starting
 * resources and map settings.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using System;

namespace SongsOfConquest.Client.Adventure.AsyncOperations.Utils
{
    /// <summary>
    /// Creates an adventure game
    /// </summary>
    public interface IAdventureGameFactory
    {
        /// <summary>
        /// Progress is reported as a float and a string, and the callback defaults to null.
        /// </summary>
        Async Create(IGame game, ITeamResourcesState startingResources, MapSettings mapSettings, Action<float, string> onProgress = null);
    }
}
