/*
 * Draws the minimap's markers. Each marker is a prefab instance whose behaviour gets sizes, a
 * type, a position and a team colour. Commanders that are alive get the small prefab, marked as
 * wielders, and every map entity gets the large one, marked as a town, unless the size setting
 * forces one prefab for all. Every commander or entity event from the facade rebuilds all markers:
 * the old ones are disposed and destroyed, then new ones are made. Without an adventure facade
 * nothing is subscribed and no markers are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Objectives;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    // Puts a marker on the minimap for every commander and map entity: small ones for commanders,
    // large ones for buildings (or all of one size), at their map position, in their team's colour.
    public class MinimapObjectDrawer : IInitializable, IDisposable
    {
        private readonly DiContainer _container;
        private readonly GameObject _smallObjectPrefab;
        private readonly GameObject _largeObjectPrefab;
        private readonly Transform _objectContainer;
        private readonly int2 _hudSize;
        private readonly MinimapObjectSize _objectSize;
        private readonly IClientAdventureFacade _facade;
        private readonly IObjectiveProvider[] _objectiveProviders;
        private readonly List<IMinimapObjectBehavior> _objects = new List<IMinimapObjectBehavior>();

        public MinimapObjectDrawer(DiContainer container, GameObject smallObjectPrefab, GameObject largeObjectPrefab, Transform objectContainer,
            int2 hudSize, MinimapObjectSize objectSize, [InjectOptional] IClientAdventureFacade facade, IObjectiveProvider[] objectiveProviders)
        {
            _container = container;
            _smallObjectPrefab = smallObjectPrefab;
            _largeObjectPrefab = largeObjectPrefab;
            _objectContainer = objectContainer;
            _hudSize = hudSize;
            _objectSize = objectSize;
            _facade = facade;
            // A missing array becomes empty, so the field is never null.
            _objectiveProviders = objectiveProviders ?? Array.Empty<IObjectiveProvider>();
        }

        /// <summary>
        /// Passes the scene-specific values as extra constructor arguments; the container supplies
        /// the rest. NonLazy creates the drawer at install, so Initialize draws the first markers.
        /// </summary>
        public static void InstallBindings(DiContainer container, GameObject smallObjectPrefab, GameObject largeObjectPrefab, Transform objectContainer,
            int2 hudSize, MinimapObjectSize objectSize)
        {
            container.BindInterfacesAndSelfTo<MinimapObjectDrawer>().AsSingle()
                .WithArguments(smallObjectPrefab, largeObjectPrefab, objectContainer, hudSize, objectSize).NonLazy();
        }

        /// <summary>
        /// The list is replaced on every redraw, so callers must not keep its items beyond the next
        /// event.
        /// </summary>
        public IReadOnlyList<IMinimapObjectBehavior> Objects => _objects;

        /// <summary>
        /// Subscriptions are made only when a facade was injected; the first draw happens either
        /// way.
        /// </summary>
        public void Initialize()
        {
            if (_facade != null)
            {
                _facade.Commands.OnCommanderAdded += HandleCommanderChanged;
                _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
                _facade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
                _facade.Commands.OnMapEntityCreated += HandleEntityChanged;
                _facade.Commands.OnMapEntityDestroyed += HandleEntityDestroyed;
                _facade.Commands.OnMapEntityClaimed += HandleEntityClaimed;
            }
            Redraw();
        }

        /// <summary>
        /// Unsubscribes the same handlers, then disposes and destroys the markers that are left.
        /// </summary>
        public void Dispose()
        {
            if (_facade != null)
            {
                _facade.Commands.OnCommanderAdded -= HandleCommanderChanged;
                _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
                _facade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
                _facade.Commands.OnMapEntityCreated -= HandleEntityChanged;
                _facade.Commands.OnMapEntityDestroyed -= HandleEntityDestroyed;
                _facade.Commands.OnMapEntityClaimed -= HandleEntityClaimed;
            }
            Clear();
        }

        // The markers follow the map: commanders that come, move or go, and entities built, destroyed or claimed.
        private void HandleCommanderChanged(ICommanderState commander) => Redraw();

        private void HandleCommanderMoved(OnCommanderMovedPayload payload) => Redraw();

        private void HandleCommanderRemoved(OnCommanderRemovedPayload payload) => Redraw();

        private void HandleEntityChanged(int entityId) => Redraw();

        private void HandleEntityDestroyed(OnMapEntityDestroyedPayload payload) => Redraw();

        private void HandleEntityClaimed(OnMapEntityClaimedPayload payload) => Redraw();

        public void Redraw()
        {
            Clear();
            // With no facade or no level loaded, the cleared markers stay cleared.
            if (_facade?.Level == null)
            {
                return;
            }

            // The map size lets each marker scale map points into the minimap's pixel size.
            int2 mapSize = new int2(_facade.Level.Width, _facade.Level.Height);
            foreach (ICommanderState commander in _facade.Commanders.All.Where(commander => commander.IsAlive))
            {
                Add(false, mapSize, new int2(commander.Position.x, commander.Position.y), MinimapObjectType.Wielder, commander.TeamId);
            }

            foreach (IMapEntity entity in _facade.MapEntities.All)
            {
                // Entities are coloured by their owning team as reported by the facade.
                Add(true, mapSize, new int2(entity.Position.x, entity.Position.y), MinimapObjectType.Town, _facade.MapEntities.GetOwningTeamId(entity.Id));
            }
        }

        private void Add(bool large, int2 mapSize, int2 point, MinimapObjectType type, int team)
        {
            // Example: with Large every marker uses the large prefab; with Dynamic only entities
            // do; with any other setting all markers are small.
            bool useLarge = _objectSize == MinimapObjectSize.Large || (_objectSize == MinimapObjectSize.Dynamic && large);
            GameObject prefab = useLarge ? _largeObjectPrefab : _smallObjectPrefab;
            // A missing prefab skips that marker instead of failing the whole redraw.
            if (prefab == null)
            {
                return;
            }

            IMinimapObjectBehavior behaviour = _container.InstantiatePrefab(prefab, _objectContainer).GetComponent<IMinimapObjectBehavior>();
            if (behaviour == null)
            {
                return;
            }

            behaviour.SetSize(mapSize, _hudSize);
            behaviour.SetType(type);
            // Every marker covers a single 1 by 1 cell at its map position.
            behaviour.SetPosition(point, new int2(1, 1));
            behaviour.SetColor(team);
            _objects.Add(behaviour);
        }

        private void Clear()
        {
            foreach (IMinimapObjectBehavior behaviour in _objects)
            {
                behaviour.Dispose();
                // The behaviour came from GetComponent, so it is a component and its whole object
                // can be destroyed.
                UnityEngine.Object.Destroy(((Component)behaviour).gameObject);
            }

            _objects.Clear();
        }
    }
}
