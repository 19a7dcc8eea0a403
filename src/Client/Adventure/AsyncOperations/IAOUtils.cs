/*
 * Declares the asynchronous entry points for starting a local adventure, joining or hosting an
 * online game, abandoning a game and fetching a platform authentication payload. Each start
 * operation returns an awaitable typed result.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Utilities;
using System;

namespace SongsOfConquest.Client.Adventure.AsyncOperations
{
    /// <summary>
    /// Async operation util
    /// </summary>
    public interface IAOUtils
    {
        /// <summary>
        /// Abandons the game
        /// </summary>
        Async AbandonGame(bool abortConnectAttempts = false);
        
        /// <summary>
        /// The progress callback defaults to null, so implementations must accept a missing
        /// callback before reporting progress.
        /// </summary>
        Async<LocalAdventureResult> LocalAdventure(NetworkLocation networkLocation, Action<OnProgressPayload> onProgress = null);

        Async<JoinGameResult> JoinGame(string uniqueLobbyId, Action<OnProgressPayload> onProgress = null);

        Async<HostGameResult> HostGame(HostOnlineGameSettings settings, Action<OnProgressPayload> onProgress = null);

        /// <summary>
        /// Takes no arguments, so the payload comes from the implementation's own context.
        /// </summary>
        Async<ConnectAuthenticationPayload> GetAuthenticationPayloadForPlatform();
    }
}
