/*
 * One row of the player context menu. It shows a localized label and, when clicked, reports its
 * stored button type through OnClickedType, which the owning menu subscribes to.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public class PlatformUserButtonEntry : MonoBehaviour
    {
        [SerializeField] private UITextMesh _buttonLabel;
        [SerializeField] private UIButton _button;

        private PlatformUserMenu _parentUserMenu;
        private PlatformUserButtonType _userButtonType;

        public UIButton Button => _button;

        public System.Action<PlatformUserButtonType> OnClickedType { get; set; }
        public void SetUpUserEntryButton(string buttonText, PlatformUserButtonType userButtonType)
        {
            _buttonLabel.Text = buttonText;
            _button.OnClicked += HandleClicked;
            _userButtonType = userButtonType;

            // Report rows get a red label that sets them apart from the other actions.
            if (_userButtonType == PlatformUserButtonType.Report)
            {
                _buttonLabel.color = FontManifest.Load().GetColor(FontColor.Red);
            }
        }

        private void HandleClicked()
        {
            OnClickedType.SafeInvoke(_userButtonType);
        }
        private void OnDestroy()
        {
            // Detaches the handler that SetUpUserEntryButton added.
            _button.OnClicked -= HandleClicked;
        }
    }
}
