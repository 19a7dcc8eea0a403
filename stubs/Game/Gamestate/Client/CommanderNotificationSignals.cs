// Stand-in for the game's action layer behind the HUD signals: tells the HUD when a commander of a local team has walked its last move.
using System;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Client.Gamestate
{
    public class CommanderNotificationSignals : IInitializable, IDisposable
    {
        private readonly IClientAdventureFacade _facade;
        private readonly IHUDActionSignals _signals;

        public CommanderNotificationSignals(IClientAdventureFacade facade, IHUDActionSignals signals)
        {
            _facade = facade;
            _signals = signals;
        }

        public void Initialize()
        {
            _facade.Commands.OnCommanderMovementDecreased += HandleMovementDecreased;
        }

        public void Dispose()
        {
            _facade.Commands.OnCommanderMovementDecreased -= HandleMovementDecreased;
        }

        private void HandleMovementDecreased(ICommanderState commander)
        {
            if (commander.MovesLeft <= 0 && _facade.Teams.GetIsLocal(commander.TeamId))
            {
                _signals.ShowCommanderNotification?.Invoke("Common/OutOfMovesNotification", commander.Id);
            }
        }
    }
}
