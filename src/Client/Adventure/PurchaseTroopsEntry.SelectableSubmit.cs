/*
 * Submitting the entry's selectable moves focus onto its slider.
 */
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Adventure
{
    public partial class PurchaseTroopsEntry
    {
        private void HandleSelectableSubmit()
        {
            _slider.FocusOn();
        }
    }
}
