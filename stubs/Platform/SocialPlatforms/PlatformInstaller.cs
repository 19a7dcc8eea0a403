// Stand-in for the platform installer: the platform the stand-in runs on (a standalone desktop build) and the bindings of every platform service.
using Analytics.Events;
using Bitwave.Platform;
using Bitwave.Platform.ModIO;
using Calviren.Platform;
using Fennelia.Analytics;
using Fennelia.BugReporter.YouTrack;
using Fennelia.SocialPlatforms.Steam;
using SongsOfConquest.Mods;
using Zenject;

namespace SongsOfConquest.SocialPlatforms
{
    public class PlatformInstaller : Installer<PlatformInstaller>
    {
        public static PlatformInformation PlatformInformation { get; } = new PlatformInformation(Platform.Standalone);

        public override void InstallBindings()
        {
            Container.BindInstance(PlatformInformation).AsSingle();
            Container.BindInterfacesAndSelfTo<OfflinePlatformManager>().AsSingle();
            Container.Bind<Bitwave.Platform.ILocalUser>().FromInstance(Bitwave.Platform.OfflineLocalUser.Primary).AsSingle();
            Container.BindInterfacesAndSelfTo<PlatformUtility>().AsSingle();
            Container.BindInterfacesAndSelfTo<ProcessLifetimeManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<KeyLocalizationManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<OfflineUserPrivilegeManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ConnectivityManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<BasicSocialManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SteamWrapper>().AsSingle();
            Container.BindInterfacesAndSelfTo<InMemoryActivityManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<UserRelationshipManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<AchievementManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<DisplayManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ModManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ProfanityCacheManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<LavaAnalytics>().AsSingle();
            Container.BindInterfacesAndSelfTo<AnalyticsEventRecorder>().AsSingle();
            Container.BindInterfacesAndSelfTo<YouTrackIssueRetriever>().AsSingle();
        }
    }
}
