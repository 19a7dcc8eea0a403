using SongsOfConquest.Client.UI;

namespace _8_UILayer.ClientView.Menu.Paus
{
    /// <summary>
    /// What the player picked in the pause menu, and the button that was used for it (null when
    /// the choice came from a shortcut), so follow-up popups can be placed next to it.
    /// </summary>
    public class PauseResponse
    {
        public PauseResponse(PauseResponseAction action, UIButton clickedButton = null)
        {
            Action = action;
            ClickedButton = clickedButton;
        }

        public PauseResponseAction Action { get; }
        public UIButton ClickedButton { get; }
    }
}
