using Fennelia.Networking;

namespace SongsOfConquest.Client.Adventure.AsyncOperations.Utils
{
    /// <summary>
    /// Post process after the map and game generation
    /// </summary>
    public interface IAdventureGamePostProcessor
    {
        /// <summary>
        /// Synchronous, unlike the Async creation step of the game factory.
        /// </summary>
        void Process(IGame game);
    }
}
