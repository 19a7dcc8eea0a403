/*
 * Binds the inspector-assigned OnlineClientMenu settings only for injection into OnlineClientMenu,
 * then creates that menu eagerly as a single instance bound under its own type and all its
 * interfaces.
 */
namespace SongsOfConquest.Client.Menu
{
    using global::Zenject;
    using UnityEngine;

    public class OnlineClientMenuInstaller : MonoInstaller<OnlineClientMenuInstaller>
    {
        [SerializeField] private OnlineClientMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<OnlineClientMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<OnlineClientMenu>();
            Container.BindInterfacesAndSelfTo<OnlineClientMenu>().AsSingle().NonLazy();
        }
    }
}
