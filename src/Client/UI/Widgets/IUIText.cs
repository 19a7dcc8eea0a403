/*
 * An interface element with a readable and settable text.
 */
namespace SongsOfConquest.Client.UI
{
    public interface IUIText : IUITransform
    {
        string Text { get; set; }
    }
}
