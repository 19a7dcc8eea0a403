/*
 * Binds the battle menu's serialized settings for AdventureBattleMenu only, and registers
 * AdventureBattleMenu as an eagerly created single instance under its interfaces. DeploymentMenu
 * is registered as a lazily created single instance.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class AdventureBattleMenuInstaller : MonoInstaller<AdventureBattleMenuInstaller>
    {
        [SerializeField] private AdventureBattleMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<AdventureBattleMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<AdventureBattleMenu>();
            Container.BindInterfacesTo<AdventureBattleMenu>().AsSingle().NonLazy();
            Container.BindInterfacesTo<SongsOfConquest.Client.Deployment.DeploymentMenu>().AsSingle();
        }
    }
}
