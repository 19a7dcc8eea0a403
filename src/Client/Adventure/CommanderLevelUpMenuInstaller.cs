/*
 * Binds the scene-serialized settings so that only CommanderLevelUpMenu receives them, and
 * registers that menu as a single shared instance under its interfaces and its own type.
 */
using SongsOfConquest.Client.Adventure;
using UnityEngine;
using Zenject;
using Resources = System.Collections.Generic.List<SongsOfConquest.Common.Economy.Resource>;

namespace SongsOfConquest.Client.Adventure
{
    public class CommanderLevelUpMenuInstaller : MonoInstaller<CommanderLevelUpMenuInstaller>
    {
        [SerializeField] CommanderLevelUpMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<CommanderLevelUpMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<CommanderLevelUpMenu>();
            // NonLazy creates the menu when the container starts, instead of waiting for the first
            // request.
            Container.BindInterfacesAndSelfTo<CommanderLevelUpMenu>().AsSingle().NonLazy();
        }
    }
}
