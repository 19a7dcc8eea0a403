// Stand-in for another player's client on the network: debug console commands bring a remote player into the game this client is in, take a lobby team for it and declare it ready, start a joined game as its host, end its adventure turns, drop it (or the game's host), and send its minimap pings and cursor, carried out by the in-memory game's server.
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Messages;
using QFSW.QC;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using Zenject;

namespace Fennelia.Networking
{
    [CommandPrefix("remote-")]
    public static class RemotePlayer
    {
        private static ILavaNetManager Manager => ProjectContext.Instance.Container.Resolve<ILavaNetManager>();

        private static LocalGame Game => Manager.currentGame as LocalGame;

        // The other player's client: the one that joined last, or the host of a game this client joined.
        private static LocalClient Remote => Game?.Host?.Clients.LastOrDefault(x => x != Game.client);

        [Command("join")]
        [CommandDescription("Another player joins the game this client is in")]
        private static string Join(string name)
        {
            LocalGame game = Game;
            if (game?.Host == null)
            {
                return "No hosted game to join.";
            }
            int clientId = game.Host.ClientIds.Max() + 1;
            LocalClient client = game.Connect(clientId, name);
            NetworkGameInfo listed = ProjectContext.Instance.Container.Resolve<LobbyServer>().Find(game.gameCode);
            if (listed != null)
            {
                listed.PlayerCount++;
            }
            // The joining client tells the host its cross-play realms, as a joining client's lobby sync does; the host answers it.
            string answer = "no answer";
            client.Commands.OnResponseExecuted += response =>
            {
                if (response is ServerResponseToLobbySettingsOnJoinCommand.Response settings)
                {
                    answer = "lobby settings changed: " + settings.DidChangeSettings;
                }
            };
            client.Commands.SendRequest(new RequestLobbySettingsOnJoinCommand.Request(new global::SongsOfConquest.SocialPlatforms.CrossplayRealm[0]));
            string seat = SeatInAdventure(game) is int team ? ", takes team " + (team + 1) : string.Empty;
            return $"{name} joined as client {clientId}{seat}; host's answer to its join: {answer}";
        }

        [Command("take-team")]
        [CommandDescription("The other player takes the lobby's first open team, as a row's take-team button does")]
        private static string TakeTeam()
        {
            LocalClient remote = Remote;
            LobbyFacade lobby = Game?.Host?.Context.GetInstance<LobbyFacade>();
            ILobbyTeamState open = lobby?.AllTeams.Take(lobby.CurrentMap.GetTotalPlayerCount())
                .FirstOrDefault(x => !lobby.HasClient(x.Id) && x.AiMode == global::SongsOfConquest.Common.Ai.AiMode.None);
            if (remote == null || open == null || lobby.GetForClient(remote.ClientID).Length > 0)
            {
                return "No open team for another player without one.";
            }
            remote.Teams.Join(open.Id, null);
            return "Client " + remote.ClientID + " takes team " + (open.Id + 1) + ".";
        }

        [Command("ready")]
        [CommandDescription("The other player declares its lobby team ready, as its Ready button does")]
        private static string Ready()
        {
            LocalClient remote = Remote;
            LobbyFacade lobby = Game?.Host?.Context.GetInstance<LobbyFacade>();
            if (remote == null || lobby == null || !lobby.Commands.CanSetReady(remote.ClientID, true).success)
            {
                return "The other player holds no lobby team.";
            }
            lobby.Commands.SetReady(remote.ClientID, true);
            return "Client " + remote.ClientID + " is ready.";
        }

        [Command("start")]
        [CommandDescription("The host of the game this client joined starts it from its lobby, as its Start button does")]
        private static string Start()
        {
            LocalGame game = Game;
            if (game?.Host == null || game.isHosting)
            {
                return "No joined game to start.";
            }
            var config = ProjectContext.Instance.Container.Resolve<global::Fennelia.GameConfig.IGameConfig>();
            var resources = new global::SongsOfConquest.Common.Gamestate.TeamResourcesState();
            foreach (global::SongsOfConquest.Common.Economy.ResourceType type in System.Enum.GetValues(typeof(global::SongsOfConquest.Common.Economy.ResourceType)))
            {
                resources.GetResource(type).Amount = config.GetValue("resources.startingResources." + type, 0);
            }
            LobbyFacade lobby = game.Host.Context.GetInstance<LobbyFacade>();
            game.properties.isOpen = false;
            lobby.Commands.PurgeUnassignedClients();
            // This client without a team is sent away, so the game starts without it.
            if (lobby.GetForClient(game.client.ClientID).Length == 0)
            {
                return "The host starts the game without this client.";
            }
            ProjectContext.Instance.Container.Resolve<global::SongsOfConquest.Client.Adventure.AsyncOperations.Utils.IAdventureGameFactory>().Create(game, resources, lobby.MapSettings);
            return "The host starts the game.";
        }

        [Command("leave")]
        [CommandDescription("The other player (or the player of the given client id) leaves the game")]
        private static string Leave()
        {
            LocalClient remote = Remote;
            return remote == null ? "No other player in the game." : Leave(remote.ClientID);
        }

        [Command("leave")]
        private static string Leave(int clientId)
        {
            LocalGame game = Game;
            if (game?.Host?.Clients.Any(x => x.ClientID == clientId && x != game.client) != true)
            {
                return "No other player with client id " + clientId + ".";
            }
            NetworkGameInfo listed = ProjectContext.Instance.Container.Resolve<LobbyServer>().Find(game.gameCode);
            if (listed != null)
            {
                listed.PlayerCount--;
            }
            game.Disconnect(clientId);
            return "Client " + clientId + " left the game.";
        }

        [Command("end-turn")]
        [CommandDescription("The other player ends its team's turn in the adventure, as its end-turn button does")]
        private static string EndTurn()
        {
            InMemoryAdventureFacade state = Adventure(Game);
            TeamState team = RemoteTeam(state);
            if (team == null || !state.Commands.CanSetReadyToEndTurn(team.Id, true))
            {
                return "The other player has no turn to end.";
            }
            state.Commands.SetReadyToEndTurn(team.Id, true);
            return "Team " + (team.Id + 1) + " ends its turn.";
        }

        [Command("ping")]
        [CommandDescription("The other player pings the minimap at a map tile")]
        private static string Ping(int x, int y)
        {
            return SendToPartners((byte)'U', team => new global::SongsOfConquest.MinimapPinging.MinimapPingUpdate(team, x, y).Pack(), true);
        }

        [Command("cursor")]
        [CommandDescription("The other player's cursor moves to a point, seen by partners that spectate its input")]
        private static string Cursor(int x, int y)
        {
            return SendToPartners(0x50, team => new global::SongsOfConquest.Spectating.InputSpectatingUpdate(team, new UnityEngine.Vector2(x, y)).Pack(), false);
        }

        // Sends the other player's message to the human clients of its team's partnership (with its own team's when asked), as the co-op senders choose them.
        private static string SendToPartners(byte identifier, System.Func<int, int> pack, bool withOwnTeam)
        {
            LocalClient remote = Remote;
            InMemoryAdventureFacade state = Adventure(Game);
            TeamState team = RemoteTeam(state);
            if (team == null)
            {
                return "No other player holding a team in the adventure.";
            }
            int[] clients = state.Teams.GetPartnershipByTeamId(team.Id).TeamsInPartnership
                .Where(x => (withOwnTeam || x != team.Id) && state.Teams.Get(x).IsHumanPlayer())
                .Select(x => state.Teams.GetClientForTeam(x)).Where(x => x >= 0).Distinct().ToArray();
            remote.Messages.Send(new Message(identifier, pack(team.Id)), clients, false);
            return "Sent to clients " + string.Join(", ", clients) + ".";
        }

        // The adventure team that the other player holds.
        private static TeamState RemoteTeam(InMemoryAdventureFacade state)
        {
            LocalClient remote = Remote;
            return remote == null ? null : state?.State.Teams.FirstOrDefault(x => x.ClientId == remote.ClientID);
        }

        private static InMemoryAdventureFacade Adventure(LocalGame game)
        {
            var state = game?.Host?.Context.Container.HasBinding<InMemoryAdventureFacade>() == true ? game.Host.Context.GetInstance<InMemoryAdventureFacade>() : null;
            return state != null && state.State.Teams.Count > 0 ? state : null;
        }

        // In a running adventure the other player takes the first computer team: it turns human, held by that player's client, and plays as a
        // partner of this client's team, which this client holds. Returns the team taken.
        public static int? SeatInAdventure(IGame game)
        {
            var local = game as LocalGame;
            InMemoryAdventureFacade state = Adventure(local);
            LocalClient remote = Remote;
            TeamState own = state?.State.Teams.FirstOrDefault(x => x.Id == state.TeamsState.LocalTeamInControlId);
            TeamState taken = state?.State.Teams.FirstOrDefault(x => x != own && !x.IsNeutral && !x.IsHumanPlayer() && x.ClientId < 0);
            if (remote == null || own == null || taken == null)
            {
                return null;
            }
            own.ClientId = local.client.ClientID;
            taken.ClientId = remote.ClientID;
            taken.IsLocal = false;
            taken.AiMode = global::SongsOfConquest.Common.Ai.AiMode.Player;
            var partners = state.Teams.GetPartnershipByTeamId(own.Id);
            state.State.Partnerships.RemoveAll(p => p.TeamsInPartnership.Contains(taken.Id));
            state.Teams.AddPartnershipStates(new Dictionary<int, List<int>> { [partners.Id] = partners.TeamsInPartnership.Append(taken.Id).Distinct().ToList() });
            return taken.Id;
        }
    }
}
