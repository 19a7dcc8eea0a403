// Stand-in for the toolkit's social platform layer: the social manager's base contract, and Steam rich presence kept in memory and logged.
using System;
using System.Collections.Generic;

namespace Fennelia.SocialPlatforms
{
    public interface ISocialManager
    {
        string userId { get; }
        string[] CommandLineArguments { get; }

        event Action<string> OnGameInviteAccepted;
        event Action OnAuthenticationChanged;

        string GetNickname();
        void SetNickname(string nickname);
        bool CanSetNickname();
    }
}

namespace Fennelia.SocialPlatforms.Steam
{
    public interface ISteamWrapper
    {
        void UpdateRichPresenceStatus(string key, string value);
    }

    // Steam is never reached: the rich presence keys are kept here, last value per key, and logged.
    public class SteamWrapper : ISteamWrapper
    {
        private readonly Dictionary<string, string> _richPresence = new Dictionary<string, string>();

        public IReadOnlyDictionary<string, string> RichPresence => _richPresence;

        public void UpdateRichPresenceStatus(string key, string value)
        {
            _richPresence[key] = value;
            UnityEngine.Debug.Log("Steam rich presence " + key + ": " + value);
        }
    }
}
