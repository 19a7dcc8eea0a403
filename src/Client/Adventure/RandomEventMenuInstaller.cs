using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Binds the RandomEventMenu settings from the inspector and creates the menu eagerly as a
    /// single instance.
    /// </summary>
    public class RandomEventMenuInstaller : MonoInstaller<RandomEventMenuInstaller>
    {
        [SerializeField] private RandomEventMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<RandomEventMenu.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<RandomEventMenu>().AsSingle().NonLazy();
        }
    }
}
