using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.UI
{
    public partial class CommanderSheetGameActions
    {
        // Lets the click and the closing popup finish before the action changes the game.
        const float ActionDelay = 0.1f;

        void ExecuteDelayedAction(MiniMenuActionButton button)
        {
            _taskProcessor.Delay(ActionDelay, _time).Wait(() =>
            {
                button.GameAction.Execute();
                OnGameActionExecuted?.Invoke();
            });
        }
    }
}
