namespace SongsOfConquest.Client.UI
{
    // A container element whose children are listed by its layout.
    public class UIListView : UITransform, IUIListView
    {
    }
}
