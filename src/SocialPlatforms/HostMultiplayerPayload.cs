/*
 * Builds and recognises one command-line flag that asks to host multiplayer; ConvertToString emits
 * exactly the token that GetFromArgs looks for, since both use the same prefix.
 */
using SongsOfConquest;
using Zenject;

namespace SongsOfConquest.SocialPlatforms
{
    public class HostMultiplayerPayload
    {
        const string IdPrefix = "htMp";
        public string ConvertToString()
        {
            return $"--{IdPrefix}";
        }

        public static HostMultiplayerPayload? GetFromArgs(string[]? commandLineArguments, ILog log)
        {
            if (commandLineArguments is null)
            {
                return null;
            }

            foreach (var commandLineArgument in commandLineArguments)
            {
                // Null entries are skipped and the match is exact and case-sensitive; the first
                // equal argument returns a payload, so the info line is logged only when a
                // non-null array holds no match.
                if (commandLineArgument?.Equals($"--{IdPrefix}") == true)
                {
                    return new HostMultiplayerPayload();
                }
            }
            log.Info($"[HOTLINK] Failed to parse HostMultiplayerPayload");
            return null;

        }        
    }
}
