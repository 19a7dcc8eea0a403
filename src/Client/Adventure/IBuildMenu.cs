/*
 * Declares a build site menu that opens asynchronously for a build site id and can be switched to
 * another site.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IBuildMenu
    {
        public Async Show(int buildSiteId, bool keepSelectionOnClose = false);
        public void Close(bool triggerCloseAction = false, bool playCloseSound = true);
        public void SetBuildSite(int buildSiteId, bool keepSelectionOnClose = false);
        public bool IsOpen { get; }
        /// <summary>
        /// Exposes the pending window operation so that callers can await it.
        /// </summary>
        public Async CurrentWindowAsync { get; }
    }
}
