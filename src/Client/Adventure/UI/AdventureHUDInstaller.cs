/*
 * Binds the inspector-set settings as one shared instance, and the HUD state handler as a
 * singleton under its interfaces and its own type, built at install (NonLazy) rather than on first
 * request.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class AdventureHUDInstaller : MonoInstaller<AdventureHUDInstaller>
    {
        [SerializeField]
        private AdventureHUDStateHandler.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<AdventureHUDStateHandler.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureHUDStateHandler>().AsSingle().NonLazy();
        }
    }
}
