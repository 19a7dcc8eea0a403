// Stand-in for the game's adventure AI: a computer team whose turn it is ends it at once (it makes no other move).
using System.Linq;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class TurnEndingAdventureAi : IAdventureAi, ITickable
    {
        private readonly InMemoryAdventureFacade _facade;

        public TurnEndingAdventureAi(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        // Decides each frame, so a turn handed to the computer is ended once the turn change has been announced.
        public void Tick()
        {
            MakeDecision();
        }

        public void MakeDecision()
        {
            foreach (var turnTeam in _facade.State.Round.CurrentTurn.Teams.ToList())
            {
                var team = _facade.TeamsState.Find(turnTeam.TeamId);
                if (team != null && !team.IsHumanPlayer() && _facade.Commands.CanSetReadyToEndTurn(team.Id, true))
                {
                    _facade.Commands.SetReadyToEndTurn(team.Id, true);
                }
            }
        }
    }
}
