/*
 * Zenject installer asset that binds the grid settings for Grid alone and registers Grid and its
 * range, sprite, prefab and tint renderers as singletons under their interfaces.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Grid
{
    [CreateAssetMenu(fileName = "Grid Installer", menuName = "Installers/Grid")]
    public class GridInstaller : ScriptableObjectInstaller<GridInstaller>
    {
        [SerializeField]
        private GridSettings _settings;

        public override void InstallBindings()
        {
            // WhenInjectedInto restricts this settings instance to Grid; other classes requesting
            // GridSettings do not get it from this binding.
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<Grid>();

            // NonLazy builds the range renderer as soon as the container starts rather than on
            // first request.
            Container.BindInterfacesTo<GridRangeRenderer>().AsSingle().NonLazy();
            Container.BindInterfacesTo<GridSpriteRenderer>().AsSingle();
            Container.BindInterfacesTo<GridPrefabRenderer>().AsSingle();
            Container.BindInterfacesTo<GridTintRenderer>().AsSingle();
            Container.BindInterfacesTo<Grid>().AsSingle();
        }
    }
}
