/*
 * Draws the tutorials page, which is registered only when a tutorial manager is bound. The page
 * has an enable toggle, a reset button, and one blue button per TutorialType value that shows that
 * tutorial.
 */
using SongsOfConquest.Client.Menu.Utils;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuTutorialContent : IOptionsContent
    {
        ITutorialManager _tutorialManager;
        public string NameKey => "Tutorials";

        public OptionsMenuTutorialContent(ITutorialManager tutorialManager)
        {
            _tutorialManager = tutorialManager;
        }

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            using (controller.SetAutoNavigationMode(false))
            {
                controller.AddToggle("EnableTutorials", _tutorialManager.TutorialsEnabled, b => _tutorialManager.TutorialsEnabled = b);
                controller.AddButton("ResetTutorials", _tutorialManager.ResetTutorials);
                controller.AddDivider();

                // Each button's lambda captures its own loop variable, so every button shows the
                // tutorial named on it, "Tutorial " plus the enum value's name.
                foreach (TutorialType enumValue in System.Enum.GetValues(typeof(TutorialType)))
                {
                    controller.AddButton("Tutorial " + enumValue, () => _tutorialManager.ShowTutorial(enumValue, true), MenuColor.Blue);
                }
            }
        }

        public void OnContentOpened() { }

        public void OnContentClosed() { }

    }
}
