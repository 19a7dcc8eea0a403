// Stand-in for the game's social platform services: the platform it runs on, users, activity, relationships, achievements and display.
using System;
using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using SongsOfConquest.RichPresence;
using UnityEngine;

namespace SongsOfConquest.SocialPlatforms
{
    public enum Platform
    {
        Standalone,
        SteamDeck,
        BattleNetPC,
        PS5,
        NintendoSwitch
    }

    [Flags]
    public enum PlatformMask
    {
        StandaloneSteam = 1 << 0,
        StandaloneGog = 1 << 1,
        Steam = 1 << 2,
        EpicOnlineServices = 1 << 3,
        ModIO = 1 << 4,
        PlayStation4 = 1 << 5,
        PlayStation5 = 1 << 6,
        Switch = 1 << 7,
        Console = PlayStation4 | PlayStation5 | Switch,
        Consoles = Console
    }

    public static class PlatformEnumExtensions
    {
        // The services and store families each platform belongs to.
        public static PlatformMask ToMask(this Platform platform)
        {
            switch (platform)
            {
                case Platform.SteamDeck:
                    return PlatformMask.Steam;
                case Platform.PS5:
                    return PlatformMask.PlayStation5;
                case Platform.NintendoSwitch:
                    return PlatformMask.Switch;
                default:
                    return 0;
            }
        }

        public static bool Includes(this PlatformMask mask, Platform platform) => (mask & platform.ToMask()) != 0;

        public static bool Includes(this Platform platform, PlatformMask mask) => mask.Includes(platform);
    }

    public class PlatformInformation
    {
        public PlatformInformation(Platform platform)
        {
            Platform = platform;
        }

        public Platform Platform { get; }
    }

    public enum CrossplayRealm
    {
    }

    public class NativeUserID : IEquatable<NativeUserID>
    {
        public NativeUserID(string stringValue)
        {
            StringValue = stringValue;
        }

        public string StringValue { get; }

        public bool Equals(NativeUserID other) => other != null && StringValue == other.StringValue;

        public override bool Equals(object obj) => Equals(obj as NativeUserID);

        public override int GetHashCode() => StringValue?.GetHashCode() ?? 0;

        public override string ToString() => StringValue;
    }

    public enum PlatformVendor
    {
        Unknown,
        Local
    }

    public interface IPlatformUtility
    {
        string PrimaryUserNetworkIDAsPhotonString { get; }

        NativeUserID TryParseFromString(string value);
        void GuessPlatformForUserID(NativeUserID userID, out Platform platform, out PlatformVendor vendor);
    }

    public class PlatformUtility : IPlatformUtility
    {
        private readonly PlatformInformation _platformInformation;

        public PlatformUtility(PlatformInformation platformInformation)
        {
            _platformInformation = platformInformation;
        }

        public string PrimaryUserNetworkIDAsPhotonString => OfflineLocalUser.Primary.NativeID.StringValue;

        public NativeUserID TryParseFromString(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new NativeUserID(value);
        }

        // Every player shares this platform; only the local user's own id is known to come from here.
        public void GuessPlatformForUserID(NativeUserID userID, out Platform platform, out PlatformVendor vendor)
        {
            platform = _platformInformation.Platform;
            vendor = OfflineLocalUser.Primary.NativeID.Equals(userID) ? PlatformVendor.Local : PlatformVendor.Unknown;
        }
    }

    public enum ActivityName
    {
        InCampaignSelect,
        Skirmish,
        PlayingSinglePlayer,
        ExplorationPartiesPlayingCoop,
        ExplorationPartiesPlayingMultiplayer
    }

    public enum ActivityResult
    {
        Success
    }

    public interface IActivityManager
    {
        void SetActivity(ActivityName activityName, ref DynamicActivityData data);
        void StopCurrentActivity(ActivityResult result);
    }

    // Keeps the current activity and passes it on as rich presence (a party's join string is logged); localized strings show their key.
    public class InMemoryActivityManager : IActivityManager
    {
        private readonly IRichPresenceManager _richPresenceManager;

        public InMemoryActivityManager(IRichPresenceManager richPresenceManager = null)
        {
            _richPresenceManager = richPresenceManager;
        }

        public ActivityName? CurrentActivity { get; private set; }
        public DynamicActivityData CurrentData { get; private set; }
        public ActivityResult? LastResult { get; private set; }

        public void SetActivity(ActivityName activityName, ref DynamicActivityData data)
        {
            CurrentActivity = activityName;
            CurrentData = data;

            string state = activityName.ToString();
            if (data.PartySize.HasValue && data.PartyMaxSize.HasValue)
            {
                state += " (" + data.PartySize.Value + "/" + data.PartyMaxSize.Value + ")";
            }
            if (data.ConnectString != null)
            {
                Debug.Log("Activity party " + data.PartyID + ", join string " + data.ConnectString);
            }

            _richPresenceManager?.UpdateActivity(new RichPresenceActivity { State = state, Details = data.OverrideDetails.Text });
        }

        public void StopCurrentActivity(ActivityResult result)
        {
            CurrentActivity = null;
            CurrentData = default;
            LastResult = result;
            _richPresenceManager?.UpdateActivity(new RichPresenceActivity());
        }
    }

    public enum UserRelationshipManagerAction
    {
        Mute,
        Block,
        ViewProfile,
        Report
    }

    public class DecoratedUserName
    {
        public DecoratedUserName(string originalName)
        {
            OriginalName = originalName;
        }

        public string OriginalName { get; }

        public override string ToString() => OriginalName;
    }

    public class DatabaseFullException : Exception
    {
    }

    public interface IUserRelationshipManager
    {
        bool IsRegistered(NativeUserID userID);
        bool CanPerformAction(UserRelationshipManagerAction action, NativeUserID userID);
        bool IsMutedLocally(NativeUserID userID);
        bool IsBlockedLocally(NativeUserID userID);
        void SetMutedLocally(NativeUserID userID, bool muted);
        void SetBlockedLocally(NativeUserID userID, bool blocked);
        IReadOnlyCollection<NativeUserID> GetBlockedLocally();
        UniTask ViewProfile(NativeUserID userID, CancellationToken cancellationToken = default);
        DecoratedUserName GetDisplayUserName(NativeUserID userID);
    }

    // Mutes and blocks are kept in memory; there is no platform overlay to show profiles with.
    public class UserRelationshipManager : IUserRelationshipManager
    {
        private readonly HashSet<NativeUserID> _muted = new HashSet<NativeUserID>();
        private readonly HashSet<NativeUserID> _blocked = new HashSet<NativeUserID>();

        public IReadOnlyCollection<NativeUserID> GetBlockedLocally() => _blocked;

        public bool IsRegistered(NativeUserID userID) => userID != null && !string.IsNullOrEmpty(userID.StringValue);

        public bool CanPerformAction(UserRelationshipManagerAction action, NativeUserID userID)
        {
            if (!IsRegistered(userID) || OfflineLocalUser.Primary.NativeID.Equals(userID))
            {
                return false;
            }

            return action != UserRelationshipManagerAction.ViewProfile;
        }

        public bool IsMutedLocally(NativeUserID userID) => userID != null && _muted.Contains(userID);

        public bool IsBlockedLocally(NativeUserID userID) => userID != null && _blocked.Contains(userID);

        public void SetMutedLocally(NativeUserID userID, bool muted) => Set(_muted, userID, muted);

        public void SetBlockedLocally(NativeUserID userID, bool blocked) => Set(_blocked, userID, blocked);

        public UniTask ViewProfile(NativeUserID userID, CancellationToken cancellationToken = default)
        {
            return UniTask.FromException(new NotSupportedException("There is no platform profile to show for " + userID + "."));
        }

        public DecoratedUserName GetDisplayUserName(NativeUserID userID)
        {
            if (userID == null)
            {
                throw new ArgumentNullException(nameof(userID));
            }

            bool isLocalUser = OfflineLocalUser.Primary.NativeID.Equals(userID);
            return new DecoratedUserName(isLocalUser ? OfflineLocalUser.Primary.Name : userID.StringValue);
        }

        private static void Set(HashSet<NativeUserID> set, NativeUserID userID, bool value)
        {
            if (userID == null)
            {
                throw new ArgumentNullException(nameof(userID));
            }

            if (value)
            {
                set.Add(userID);
            }
            else
            {
                set.Remove(userID);
            }
        }
    }

    public enum AchievementName
    {
        FirstVictory,
        CampaignCompleted,
        HundredBattlesWon,
    }

    public interface IAchievementManager
    {
        void Complete(AchievementName achievementName);
        void SetProgress(AchievementName achievementName, int progress);
    }

    public class AchievementManager : IAchievementManager
    {
        private readonly HashSet<AchievementName> _completed = new HashSet<AchievementName>();
        private readonly Dictionary<AchievementName, int> _progress = new Dictionary<AchievementName, int>();

        public IReadOnlyCollection<AchievementName> Completed => _completed;
        public IReadOnlyDictionary<AchievementName, int> Progress => _progress;

        // The platform announces an unlock or a step of progress, as its overlay does.
        public void Complete(AchievementName achievementName)
        {
            if (_completed.Add(achievementName))
            {
                Debug.Log("Achievement unlocked: " + achievementName);
            }
        }

        public void SetProgress(AchievementName achievementName, int progress)
        {
            _progress[achievementName] = progress;
            Debug.Log("Achievement progress: " + achievementName + " " + progress);
        }
    }

    public interface IDisplayManager
    {
        bool AllowWindowed { get; }
        bool Fullscreen { get; set; }

        Resolution[] GetAvailableResolutions();
        void SetResolution(Resolution resolution);
    }

    // A desktop display: windowed mode allowed, everything else goes to the engine's Screen.
    public class DisplayManager : IDisplayManager
    {
        public bool AllowWindowed => true;

        public bool Fullscreen
        {
            get => Screen.fullScreen;
            set => Screen.fullScreen = value;
        }

        public Resolution[] GetAvailableResolutions() => Screen.resolutions;

        public void SetResolution(Resolution resolution) => Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
    }
}
