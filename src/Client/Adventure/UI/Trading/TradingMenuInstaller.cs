/*
 * Binds the serialized TradingMenu settings for injection into TradingMenu only, and binds
 * TradingMenu as one eagerly created instance under itself and its interfaces.
 */
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI.Trading
{
    public class TradingMenuInstaller : MonoInstaller<TradingMenuInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<TradingMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<TradingMenu>();
            Container.BindInterfacesAndSelfTo<TradingMenu>().AsSingle().NonLazy();
        }

        [SerializeField]
        private TradingMenu.Settings _settings;
    }
}
