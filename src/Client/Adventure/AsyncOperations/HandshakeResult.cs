using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Client.Adventure.AsyncOperations
{
    /// <summary>
    /// Handshake result
    /// </summary>
    public struct HandshakeResult
    {
        /// <summary>
        /// Successfully handshaked
        /// </summary>
        public bool Success;
        
        /// <summary>
        /// The error message
        /// </summary>
        public string ErrorMessage;
    }
}
