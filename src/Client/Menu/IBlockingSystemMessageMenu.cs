/*
 * Declares system messages that are shown and hidden per owner object, plus HideAll and an open
 * flag.
 */
namespace SongsOfConquest.Client.Menu
{
    public interface IBlockingSystemMessageMenu
    {
        void Show(object owner, string header, string message);
        void Hide(object owner);
        void HideAll();

        bool IsOpen { get; }
    }
}
