/*
 * Zenject installer that binds the inspector-set CommanderHUD settings as a single instance and
 * creates CommanderHUD eagerly, exposed under its interfaces and its own type.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class CommanderHUDInstaller : MonoInstaller<CommanderHUDInstaller>
    {
        [SerializeField]
        private CommanderHUD.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<CommanderHUD.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<CommanderHUD>().AsSingle().NonLazy();
        }
    }
}
