using Zenject;

namespace SongsOfConquest.Client.Battle.Menu
{
    // Shows the start-of-battle popup once the battle scene has loaded; the popup then tells the
    // battle that the local side is ready.
    public class BattleStartPopupOpener : IInitializable
    {
        private readonly BattleStatePopup _popup;

        public BattleStartPopupOpener(BattleStatePopup popup)
        {
            _popup = popup;
        }

        public void Initialize()
        {
            _popup.Show();
        }
    }
}
