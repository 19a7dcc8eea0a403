using Fennelia.Utilities;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Decides when each tutorial is shown and remembers which ones the player has seen.
    /// </summary>
    public interface ITutorialManager
    {
        bool TutorialsEnabled { get; set; }
        bool IsTutorialShowing { get; }

        bool HasBeenShown(TutorialType tutorialType);
        /// <summary>
        /// Completes at once when the tutorial is not shown, otherwise when its menu closes.
        /// </summary>
        Async ShowTutorial(TutorialType tutorialType, bool forceShow = false);
        void MarkAsShown(TutorialType tutorialType);
        void ForceHide();
        void ResetTutorials();
    }
}
