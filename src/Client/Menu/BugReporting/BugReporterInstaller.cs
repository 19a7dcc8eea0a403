using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting
{
    /// <summary>
    /// Binds the bug reporter, which keeps the report being written across scene loads, and the
    /// keyboard shortcut that opens the reporter menu. The reporter reads the encrypted build
    /// settings (byte[][]), which the container must already hold.
    /// </summary>
    public class BugReporterInstaller : Installer<BugReporterInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesTo<BugReporter>().AsSingle();
            Container.BindInterfacesTo<BugReporterKeyboardPoller>().AsSingle();
        }
    }
}
