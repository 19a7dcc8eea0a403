using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Client.UI
{
    // The name to show for a team: the name the team or its lobby slot holds.
    public interface IPlatformNameManager
    {
        string GetName(ITeamState team);
        string GetName(ILobbyTeamState team);
    }

    public class PlatformNameManager : IPlatformNameManager
    {
        public string GetName(ITeamState team)
        {
            return team?.Name ?? string.Empty;
        }

        public string GetName(ILobbyTeamState team)
        {
            return team?.StoredName ?? string.Empty;
        }
    }
}
