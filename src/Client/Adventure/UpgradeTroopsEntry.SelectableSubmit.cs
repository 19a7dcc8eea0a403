/*
 * Submitting the entry's selectable moves the focus to its slider.
 */
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Adventure
{
    public partial class UpgradeTroopsEntry
    {
        private void HandleSelectableSubmit()
        {
            _slider.FocusOn();
        }
    }
}
