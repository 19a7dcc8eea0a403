/*
 * Declares a small menu for one map entity whose awaited result is a HUDActionType.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.GameActions;

namespace SongsOfConquest.Client.Adventure
{
    public interface IMapEntityMiniMenu
    {
        Async<HUDActionType> Show(int entityId);
        void Hide();
    }
}
