using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using SongsOfConquest.Common.Utilities;
using System;
using System.Threading;

namespace SongsOfConquest.Client.Adventure.AsyncOperations
{
    /// <summary>
    /// Connects to the other player
    /// </summary>
    public interface IHandshakeManager
    {
        /// <summary>
        /// Performs the handshake when joining or when hosting again, sends back the local PlayerId for the connection and
        /// updates the GameStateFacade to reset the game state.
        /// </summary>
        UniTask<HandshakeResult> HandleHandshakeJoinGame(
            IGame game, CancellationToken cancellationToken = default, Action<OnProgressPayload> onProgress = default);

        
        /// <summary>
        /// Performs the handshake when joining or when hosting again, sends back the local PlayerId for the connection and
        /// updates the GameStateFacade to reset the game state.
        /// </summary>
        UniTask<HandshakeResult> HandleHandshakeHostGame(
            IGame game, CancellationToken cancellationToken = default, Action<OnProgressPayload> onProgress = default);
    }
}
