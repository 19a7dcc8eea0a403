/*
 * Declares Show, Hide and an IsOpen query for a host disconnect menu.
 */
namespace SongsOfConquest.Client.Menu
{
    public interface IHostDisconnectMenu
    {
        void Show();
        void Hide();

        bool IsOpen { get; }
    }
}
