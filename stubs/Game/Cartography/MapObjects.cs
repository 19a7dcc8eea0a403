// Stand-in for the game's map-object layer: builds each map entity's map-object prefab (its view blueprint's default prefab, else a blank object) at its tile, under its own context holding the entity, as the adventure state gains entities, and removes it when its entity is destroyed.
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Fennelia.Cartography
{
    public class MapObjectBuilder : IInitializable, IDisposable
    {
        private readonly DiContainer _container;
        private readonly IClientAdventureFacade _facade;
        private readonly ICartographyConverter _converter;
        private Transform _root;
        private readonly Dictionary<int, GameObject> _views = new Dictionary<int, GameObject>();

        public MapObjectBuilder(DiContainer container, IClientAdventureFacade facade, ICartographyConverter converter)
        {
            _container = container;
            _facade = facade;
            _converter = converter;
        }

        public void Initialize()
        {
            _root = new GameObject("MapObjects").transform;
            foreach (IMapEntity entity in _facade.MapEntities.All)
            {
                Build(entity.Id);
            }
            _facade.Commands.OnMapEntityCreated += Build;
            _facade.Commands.OnMapEntityDestroyed += Remove;
        }

        public void Dispose()
        {
            _facade.Commands.OnMapEntityCreated -= Build;
            _facade.Commands.OnMapEntityDestroyed -= Remove;
        }

        // A destroyed entity's map object goes with it.
        private void Remove(OnMapEntityDestroyedPayload payload)
        {
            if (_views.TryGetValue(payload.MapEntityId, out GameObject view))
            {
                _views.Remove(payload.MapEntityId);
                Object.Destroy(view);
            }
        }

        private void Build(int mapEntityId)
        {
            IMapEntity entity = _facade.MapEntities.Get(mapEntityId);
            GameObject prefab = (entity as MapEntity)?.Blueprint.GetComponentBlueprint<ViewComponent>()?._defaultPrefab;
            GameObject view;
            if (prefab != null)
            {
                bool active = prefab.activeSelf;
                prefab.SetActive(false);
                view = Object.Instantiate(prefab, _root);
                prefab.SetActive(active);
            }
            else
            {
                view = new GameObject(entity.NameKey);
                view.SetActive(false);
                view.transform.SetParent(_root, false);
            }
            view.transform.position = _converter.PointToWorld(new int2(entity.Position.x, entity.Position.y));
            if (view.GetComponent<MapEntityView>() == null)
            {
                view.AddComponent<MapEntityView>();
            }
            _views[mapEntityId] = view;
            view.AddComponent<GameObjectContext>().NormalInstallers = new InstallerBase[] { new MapObjectInstaller(entity) };
            // Placed in the scene first, then injected, so its parts find themselves active as they set up.
            view.SetActive(true);
            _container.Inject(view.GetComponent<GameObjectContext>());
        }

        private class MapObjectInstaller : Installer
        {
            private readonly IMapEntity _entity;

            public MapObjectInstaller(IMapEntity entity)
            {
                _entity = entity;
            }

            public override void InstallBindings()
            {
                Container.Bind<IMapEntity>().FromInstance(_entity).AsSingle();
            }
        }
    }
}
