/*
 * Declares a confirm menu showing a header, body and Cost that resolves to a confirmed flag plus a
 * button index. HideMenu closes it with a bool.
 */
using SongsOfConquest.Common.Economy;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IWorldConfirmMenu
    {
        Async<(bool confirmed, int buttonIndex)> ShowMenuAtPoint(string header, string body, Cost cost);
        void HideMenu(bool confirm);
    }
}
