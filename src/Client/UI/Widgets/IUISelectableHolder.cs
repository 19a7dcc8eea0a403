using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // Anything that owns the Selectable used for navigation and gamepad focus.
    public interface IUISelectableHolder
    {
        Selectable GetSelectable();
    }
}
