/*
 * Marks a list view element; it adds nothing to the transform interface.
 */
namespace SongsOfConquest.Client.UI
{
    public interface IUIListView : IUITransform
    {
    }
}
