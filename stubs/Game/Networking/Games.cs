// Stand-in for the networking library's teams and players: the server keeps them, each client holds the copies it was last sent.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking.Games
{
    public interface IClientTeamManager
    {
        event Action OnSynced;

        Team[] All { get; }

        Team[] GetAllForPlayer(int clientId);

        void Join(int teamId, string password);

        void SetName(int teamId, string name);

        void SetPassword(int teamId, string password);
    }

    public interface IServerTeamManager
    {
        Team[] All { get; }

        Team Get(int teamId);

        void Add(Team team);

        void SetName(int teamId, string name);

        void SetColor(int teamId, int color);

        void ForceJoin(int clientId, int teamId);

        void SetComputerControlled(int teamId, bool isComputerControlled);
    }

    public interface IClientPlayerManager
    {
        event Action<IPlayer> OnPlayerConnected;

        event Action<IPlayer> OnPlayerDisconnected;

        Player[] All { get; }

        void Setup(string name, int addons);
    }

    public interface IServerPlayerManager
    {
        Player[] All { get; }

        void RefreshPlayerData(Player[] players);
    }

    // The server's teams, created when a caller first addresses a team id; every change is sent to the clients.
    public class ServerTeamManager : IServerTeamManager
    {
        private readonly SortedDictionary<int, Team> _teams = new SortedDictionary<int, Team>();
        private readonly Action _onChanged;

        public ServerTeamManager(Action onChanged)
        {
            _onChanged = onChanged;
        }

        public Team[] All => _teams.Values.ToArray();

        public Team Get(int teamId)
        {
            return _teams.TryGetValue(teamId, out var team) ? team : null;
        }

        public void Add(Team team)
        {
            _teams[team.TeamID] = team;
            _onChanged();
        }

        public void SetName(int teamId, string name)
        {
            GetOrCreate(teamId).Name = name;
            _onChanged();
        }

        public void SetColor(int teamId, int color)
        {
            GetOrCreate(teamId).Color = color;
            _onChanged();
        }

        public void SetPassword(int teamId, string password)
        {
            GetOrCreate(teamId).Password = password;
            _onChanged();
        }

        public void ForceJoin(int clientId, int teamId)
        {
            var team = GetOrCreate(teamId);
            if (!team.Clients.Contains(clientId))
            {
                team.Clients.Add(clientId);
            }
            _onChanged();
        }

        // A team without a password, or with the same one, takes the client.
        public bool Join(int clientId, int teamId, string password)
        {
            var team = GetOrCreate(teamId);
            if (!string.IsNullOrEmpty(team.Password) && team.Password != password)
            {
                return false;
            }
            ForceJoin(clientId, teamId);
            return true;
        }

        public void SetComputerControlled(int teamId, bool isComputerControlled)
        {
            GetOrCreate(teamId).IsComputerControlled = isComputerControlled;
            _onChanged();
        }

        public void RemoveClient(int clientId)
        {
            foreach (var team in _teams.Values)
            {
                team.Clients.Remove(clientId);
            }
            _onChanged();
        }

        private Team GetOrCreate(int teamId)
        {
            if (!_teams.TryGetValue(teamId, out var team))
            {
                // A team starts in a colour of its own, as the lobby's slots do.
                team = new Team { TeamID = teamId, Color = teamId };
                _teams.Add(teamId, team);
            }
            return team;
        }
    }

    public class ServerPlayerManager : IServerPlayerManager
    {
        private readonly List<Player> _players = new List<Player>();
        private readonly Action _onChanged;

        public ServerPlayerManager(Action onChanged)
        {
            _onChanged = onChanged;
        }

        public Player[] All => _players.ToArray();

        public void RefreshPlayerData(Player[] players)
        {
            _players.Clear();
            _players.AddRange(players);
            _onChanged();
        }

        public void Setup(int clientId, string name, int addons, string userId)
        {
            var player = _players.FirstOrDefault(x => x.ClientID == clientId);
            if (player == null)
            {
                player = new Player { ClientID = clientId };
                _players.Add(player);
            }
            player.Name = name;
            player.Addons = addons;
            player.UserID = userId;
            _onChanged();
        }

        public void Remove(int clientId)
        {
            _players.RemoveAll(x => x.ClientID == clientId);
            _onChanged();
        }
    }

    public class ClientTeamManager : IClientTeamManager
    {
        private readonly int _clientId;
        private readonly Func<ServerTeamManager> _server;
        private Team[] _teams = Array.Empty<Team>();

        public ClientTeamManager(int clientId, Func<ServerTeamManager> server)
        {
            _clientId = clientId;
            _server = server;
        }

        public event Action OnSynced;

        public Team[] All => _teams;

        public Team[] GetAllForPlayer(int clientId)
        {
            return _teams.Where(x => x.Clients.Contains(clientId)).ToArray();
        }

        public void Join(int teamId, string password)
        {
            _server()?.Join(_clientId, teamId, password);
        }

        public void SetName(int teamId, string name)
        {
            _server()?.SetName(teamId, name);
        }

        public void SetPassword(int teamId, string password)
        {
            _server()?.SetPassword(teamId, password);
        }

        public void Receive(IEnumerable<Team> teams)
        {
            _teams = teams.Select(x => x.Copy()).ToArray();
            OnSynced?.Invoke();
        }
    }

    public class ClientPlayerManager : IClientPlayerManager
    {
        private readonly int _clientId;
        private readonly Func<ServerPlayerManager> _server;
        private Player[] _players = Array.Empty<Player>();

        public ClientPlayerManager(int clientId, Func<ServerPlayerManager> server)
        {
            _clientId = clientId;
            _server = server;
        }

        public event Action<IPlayer> OnPlayerConnected;

        public event Action<IPlayer> OnPlayerDisconnected;

        public Player[] All => _players;

        // The platform user this client signed in as, sent with its player.
        public string UserID { get; set; }

        public void Setup(string name, int addons)
        {
            _server()?.Setup(_clientId, name, addons, UserID);
        }

        // Raises a connection for each player new to this client and a disconnection for each one gone.
        public void Receive(IEnumerable<Player> players)
        {
            var previous = _players;
            _players = players.Select(x => x.Copy()).ToArray();
            foreach (var gone in previous.Where(p => _players.All(x => x.ClientID != p.ClientID)))
            {
                OnPlayerDisconnected?.Invoke(gone);
            }
            foreach (var added in _players.Where(p => previous.All(x => x.ClientID != p.ClientID)))
            {
                OnPlayerConnected?.Invoke(added);
            }
        }
    }
}

namespace Fennelia.Networking.Games.Teams
{
    public class Team
    {
        public int TeamID { get; set; }

        public string Name { get; set; }

        public int Color { get; set; }

        public string Password { get; set; }

        public bool IsComputerControlled { get; set; }

        public List<int> Clients { get; set; } = new List<int>();

        public int Client => Clients.Count > 0 ? Clients[0] : -1;

        public bool HasClient => Clients.Count > 0;

        public void SetClient(int clientId)
        {
            Clients.Clear();
            if (clientId >= 0)
            {
                Clients.Add(clientId);
            }
        }

        public Team Copy()
        {
            return new Team { TeamID = TeamID, Name = Name, Color = Color, Password = Password, IsComputerControlled = IsComputerControlled, Clients = new List<int>(Clients) };
        }
    }
}

namespace Fennelia.Networking.Games.Players
{
    public class Player : IPlayer
    {
        public int ClientID { get; set; }

        public string Name { get; set; }

        public int Addons { get; set; }

        public string UserID { get; set; }

        public Player Copy()
        {
            return new Player { ClientID = ClientID, Name = Name, Addons = Addons, UserID = UserID };
        }
    }
}
