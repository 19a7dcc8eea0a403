/*
 * Declares a castable button with a reset, async show and hide, and async marks for gained, lost,
 * cast, selected and deselected. It also has a frame setter.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu.Common
{
    public interface ICastableButton : IUIButton
    {
        void Reset();

        Async Show();
        Async Hide();
        Async MarkGained();
        Async MarkLossed();
        Async MarkCasted();
        Async MarkSelected();
        Async Deselect();

        void SetFrame(CastableFrame frame);
    }
}
