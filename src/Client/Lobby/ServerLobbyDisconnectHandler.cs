/*
 * When a player disconnects while this client hosts the lobby, it finds each human-controlled team
 * assigned to that player's client. For each such team it issues a reset command through the
 * server, which processes the response and sends it on. Initialize subscribes and Dispose
 * unsubscribes, so handling runs only between those calls.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using Zenject;

namespace SongsOfConquest.Client.Lobby
{
    public class ServerLobbyDisconnectHandler : IInitializable, IDisposable
    {
        private readonly IGame _game;
        private readonly ICommonLobbyFacade _lobbyFacade;
        [Inject]
        public ServerLobbyDisconnectHandler(IGame game, ICommonLobbyFacade lobbyFacade)
        {
            _game = game;
            _lobbyFacade = lobbyFacade;
        }

        public void Initialize()
        {
            _lobbyFacade.NetworkPlayerManager.OnPlayerDisconnected += HandlePlayerDisconnected;
        }

        public void Dispose()
        {
            _lobbyFacade.NetworkPlayerManager.OnPlayerDisconnected -= HandlePlayerDisconnected;
        }

        private void HandlePlayerDisconnected(IPlayer player)
        {
            // Non-hosting clients ignore disconnects; only the host issues the team resets.
            if (!_lobbyFacade.IsHosting)
                return;

            foreach (var team in _lobbyFacade.AllTeams)
            {
                // AI teams have no client, so only human teams can belong to the disconnected
                // player.
                if (team.AiMode != AiMode.Human) continue;
                if (_lobbyFacade.GetClientForTeam(team.Id) != player.ClientID) continue;

                _game.server.Commands.ProcessServerResponse(new ResetTeamLobbyCommand.Response(team.Id), ResponseProcessType.ProcessAndSend, null);
            }
        }
    }
}
