// Stand-in for the platform layer's core services: one local offline user, keys as localized text, no platform privileges.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using SongsOfConquest.SocialPlatforms;
using UnityEngine.InputSystem;

namespace Bitwave.Platform
{
    public readonly struct LocalUserID : IEquatable<LocalUserID>
    {
        public LocalUserID(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool Equals(LocalUserID other) => Value == other.Value;

        public override bool Equals(object obj) => obj is LocalUserID other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();

        public static bool operator ==(LocalUserID a, LocalUserID b) => a.Equals(b);

        public static bool operator !=(LocalUserID a, LocalUserID b) => !a.Equals(b);
    }

    public enum UserEventType
    {
        UpdatedName
    }

    public interface ILocalUser
    {
        LocalUserID LocalID { get; }
        string Name { get; }
    }

    public interface INativeLocalUser : ILocalUser
    {
        NativeUserID NativeID { get; }
    }

    // The one user of the stand-in: signed in locally, named after the machine's account.
    public sealed class OfflineLocalUser : INativeLocalUser
    {
        public static readonly OfflineLocalUser Primary = new OfflineLocalUser();

        private OfflineLocalUser()
        {
            Name = string.IsNullOrEmpty(Environment.UserName) ? "Player" : Environment.UserName;
            NativeID = new NativeUserID("local:" + Name);
        }

        public LocalUserID LocalID => new LocalUserID(0);

        public string Name { get; }

        public NativeUserID NativeID { get; }
    }

    public interface IPlatformManager
    {
        string PlatformName { get; }
        ILocalUser PrimaryUser { get; }

        event Action<LocalUserID, UserEventType> OnUserEvent;

        void GetAssociatedGamepads(NativeUserID nativeID, List<Gamepad> results);
    }

    public class PlatformError
    {
        public PlatformError(Enum code, string message)
        {
            Code = code;
            Message = message;
        }

        public Enum Code { get; }
        public string Message { get; }

        public bool Is(Enum code) => Code != null && Code.Equals(code);

        public override string ToString() => Code + ": " + Message;
    }

    public class PlatformErrorException : Exception
    {
        public PlatformErrorException(PlatformError error) : base(error.ToString())
        {
            Error = error;
        }

        public PlatformError Error { get; }
    }

    public enum ProcessState
    {
        Running
    }

    public interface IProcessLifetimeManager
    {
        event Action<ProcessState> OnStateChanged;
    }

    // A desktop process is never suspended, so it stays Running and the event never fires.
    public class ProcessLifetimeManager : IProcessLifetimeManager
    {
        public event Action<ProcessState> OnStateChanged
        {
            add { }
            remove { }
        }
    }

    public interface ILocalizationManager
    {
        string Localize(string key);
    }

    // Localization returns the key as the text.
    public class KeyLocalizationManager : ILocalizationManager
    {
        public string Localize(string key) => key;
    }

    public enum UserPrivilege
    {
        UseDownloadableContent
    }

    public interface IUserPrivilegeManager
    {
        event Action OnPrivilegesChanged;

        UniTask<bool> RequestPrivilege(UserPrivilege privilege, bool showResolveUI, CancellationToken cancellationToken = default);
    }

    // The standalone platform's user: no account restrictions apply, so a privilege request is granted; nothing changes them.
    public class OfflineUserPrivilegeManager : IUserPrivilegeManager
    {
        public event Action OnPrivilegesChanged
        {
            add { }
            remove { }
        }

        public UniTask<bool> RequestPrivilege(UserPrivilege privilege, bool showResolveUI, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(true);
        }
    }

    public enum ActivityStringType
    {
        Raw,
        Localization,
        LocalizationKey,
        Localized
    }

    public readonly struct ActivityString
    {
        public ActivityString(ActivityStringType type, string text)
        {
            Type = type;
            Text = text;
        }

        public ActivityStringType Type { get; }
        public string Text { get; }

        public override string ToString() => Text;
    }

    public struct DynamicActivityData
    {
        public ActivityString OverrideDetails;
        public string ConnectString;
        public string PartyID;
        public int? PartySize;
        public int? PartyMaxSize;
    }
}
