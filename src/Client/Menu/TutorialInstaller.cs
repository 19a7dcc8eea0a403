using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Binds the tutorials of a scene: the manifest they are read from, the menu that shows them
    /// and the manager that decides when each one is shown.
    /// </summary>
    public class TutorialInstaller : MonoInstaller<TutorialInstaller>
    {
        [SerializeField] private TutorialManifest _tutorialManifest;
        [SerializeField] private TutorialMenu _tutorialMenu;

        public override void InstallBindings()
        {
            Container.Bind<ITutorialManifest>().FromInstance(_tutorialManifest).AsSingle();
            Container.Bind<ITutorialMenu>().FromInstance(_tutorialMenu).AsSingle();
            Container.Bind<ITutorialManager>().To<TutorialManager>().AsSingle();
        }
    }
}
