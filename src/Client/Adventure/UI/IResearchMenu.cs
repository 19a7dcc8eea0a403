/*
 * Declares a research menu shown asynchronously, with a content check and a hide.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.UI
{
    public interface IResearchMenu
    {
        /// <summary>
        /// The value -1 is used when the caller passes no map entity id.
        /// </summary>
        Async Show(int mapEntityId = -1);
        void Hide();
        bool HasContent();
    }
}
