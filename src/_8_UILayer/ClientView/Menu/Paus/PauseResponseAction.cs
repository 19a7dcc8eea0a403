/*
 * Actions the pause menu can report, from closing itself to opening sub-menus, restarting or
 * quitting.
 */
namespace _8_UILayer.ClientView.Menu.Paus
{
    public enum PauseResponseAction
    {
        Close,
        OpenOptions,
        QuitToMainMenu,
        OpenSaveGameMenu,
        OpenLoadGameMenu,
        OpenTutorials,
        Restart,
        QuitToMapEditor,
        OpenGamepadControls,
        QuitApplication,
    }
}
