/*
 * Binds the inspector-set settings for PostAdventureStatsMenu only, and binds the menu as a single
 * instance under all its interfaces. NonLazy creates it immediately, so its Initialize runs.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class PostAdventureStatsMenuInstaller : MonoInstaller<PostAdventureStatsMenuInstaller>
    {
        [SerializeField] private PostAdventureStatsMenu.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<PostAdventureStatsMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<PostAdventureStatsMenu>();
            Container.BindInterfacesTo<PostAdventureStatsMenu>().AsSingle().NonLazy();
        }
    }
}
