/*
 * Binds the serialized HostileJoinMenu settings and one HostileJoinMenu instance, created at
 * install time, under its interfaces and its own type.
 */
using SongsOfConquest.Client.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class HostileJoinMenuInstaller : MonoInstaller<HostileJoinMenuInstaller>
    {
        [SerializeField] HostileJoinMenu.Settings _settings;
        
        public override void InstallBindings()
        {
            Container.Bind<HostileJoinMenu.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<HostileJoinMenu>().AsSingle().NonLazy();
        }
    }
}
