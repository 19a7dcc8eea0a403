// Stand-in for the game's social manager: the one local offline user, signed in from the start, with a nickname it may change.
using System;
using System.Threading;
using Bitwave.Platform;
using Bitwave.Platform.EOS.Social;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    public interface ISocialManager : Fennelia.SocialPlatforms.ISocialManager
    {
        ILocalUser SignedInUser { get; }

        event Action<ISocialManager, SocialUserEventType> OnUserEvent;

        UniTask SignInPrimary(bool interactive, CancellationToken cancellationToken = default);
        void SignOut();
    }

    public class BasicSocialManager : ISocialManager
    {
        private static readonly Random NameRandom = new Random();

        private string _nickname = OfflineLocalUser.Primary.Name;

        public ILocalUser SignedInUser { get; private set; } = OfflineLocalUser.Primary;

        public string userId => OfflineLocalUser.Primary.NativeID.StringValue;

        public string[] CommandLineArguments { get; set; } = Environment.GetCommandLineArgs();

        public event Action<ISocialManager, SocialUserEventType> OnUserEvent;

        public event Action OnAuthenticationChanged;

        // No platform overlay exists to accept an invite from.
        public event Action<string> OnGameInviteAccepted
        {
            add { }
            remove { }
        }

        public static string GetRandomPlayerName()
        {
            lock (NameRandom)
            {
                return "Player" + NameRandom.Next(1000, 10000);
            }
        }

        public string GetNickname() => _nickname;

        public void SetNickname(string nickname)
        {
            if (_nickname == nickname)
            {
                return;
            }

            _nickname = nickname;
            OnUserEvent?.Invoke(this, SocialUserEventType.UpdatedName);
        }

        public bool CanSetNickname() => true;

        public UniTask SignInPrimary(bool interactive, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return UniTask.FromException(new PlatformErrorException(new PlatformError(SocialErrorCode.Cancelled, "Sign-in was cancelled.")));
            }

            if (SignedInUser != null)
            {
                return UniTask.FromException(new PlatformErrorException(new PlatformError(SocialErrorCode.AlreadyLinked, "The local user is already signed in.")));
            }

            SignedInUser = OfflineLocalUser.Primary;
            OnUserEvent?.Invoke(this, SocialUserEventType.LoggedIn);
            OnAuthenticationChanged?.Invoke();
            return UniTask.CompletedTask;
        }

        public void SignOut()
        {
            if (SignedInUser == null)
            {
                return;
            }

            SignedInUser = null;
            OnUserEvent?.Invoke(this, SocialUserEventType.LoggedOut);
            OnAuthenticationChanged?.Invoke();
        }
    }
}
