using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Binds the ClaimMenu settings from the inspector and creates the menu eagerly as a single
    /// instance.
    /// </summary>
    public class ClaimMenuInstaller : MonoInstaller<ClaimMenuInstaller>
    {
        [SerializeField] private ClaimMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<ClaimMenu.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<ClaimMenu>().AsSingle().NonLazy();
        }
    }
}
