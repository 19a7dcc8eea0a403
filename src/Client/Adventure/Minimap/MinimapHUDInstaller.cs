/*
 * Binds the minimap HUD and its helpers into a Zenject container when the installer runs. It can
 * also install the object drawer, sized from this component's RectTransform. It binds the HUD
 * settings for MinimapHUD only, and binds MinimapHUD as a non-lazy singleton along with the ping
 * manager. MinimapObjectDrawer gets objective providers from the game client's context, or an
 * empty array when no game was injected.
 */
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Objectives;
using Fennelia.Networking;

 namespace SongsOfConquest.Client.Adventure.Minimap
 {
     public class MinimapHUDInstaller : MonoInstaller<MinimapHUDInstaller>
     {
         [InjectOptional] private IGame _game;

        [SerializeField]
        private MinimapHUD.Settings _settings;
        [SerializeField]
        private bool _drawObjects = true;
        [SerializeField]
        private Transform _objectContainer;
        [SerializeField]
        private GameObject _smallObjectPrefab;
        [SerializeField]
        private GameObject _largeObjectPrefab;
        [SerializeField]
        private MinimapObjectSize _objectSize;

        public override void InstallBindings()
        {
            if (_drawObjects)
            {
                // The HUD size in pixels is truncated to int, so a sizeDelta of 255.7 x 200
                // becomes int2(255, 200).
                Vector2 size = GetComponent<RectTransform>().sizeDelta;
                MinimapObjectDrawer.InstallBindings(Container, _smallObjectPrefab, _largeObjectPrefab, _objectContainer, new Unity.Mathematics.int2((int)size.x, (int)size.y), _objectSize);
            }

            Container.Bind<MinimapHUD.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<MinimapHUD>();
            Container.BindInterfacesAndSelfTo<MinimapHUD>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.MinimapPinging.MinimapPingManager>().AsSingle();

            // _game is optional, so it is null when nothing binds IGame.
            if (_game != null)
            {
                IObjectiveProvider[] objectiveProviders = _game.client.Context.GetAllInstances<IObjectiveProvider>();
                Container.BindInstance(objectiveProviders).AsSingle().WhenInjectedInto<MinimapObjectDrawer>();
            }
            else
            {
                // With no game, MinimapObjectDrawer still receives an array, but it holds no
                // providers.
                Container.BindInstance(new IObjectiveProvider[]{ }).AsSingle().WhenInjectedInto<MinimapObjectDrawer>();
            }
        }
    }
}
