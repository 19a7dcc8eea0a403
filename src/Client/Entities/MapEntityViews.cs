using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Entities
{
    /// <summary>
    /// The scene object showing a map entity, with the nodes the camera focuses on and menus open
    /// at.
    /// </summary>
    public interface IMapEntityView : ISpecialEffectTarget
    {
        GameObject gameObject { get; }
        Transform CameraNode { get; }
        Transform MenuNode { get; }
    }

    /// <summary>
    /// The views of the map entities that have one, by map entity id.
    /// </summary>
    public interface IMapEntityViewManager
    {
        bool HasView(int mapEntityId);

        /// <summary>
        /// Null when the entity has no view.
        /// </summary>
        IMapEntityView GetView(int mapEntityId);

        bool TryGetView(int mapEntityId, out IMapEntityView view);
    }

    /// <summary>
    /// The view object of a map entity. Unset nodes fall back to the object itself; the target id
    /// is the map entity's id.
    /// </summary>
    public class MapEntityView : MonoBehaviour, IMapEntityView
    {
        [SerializeField] private Transform _cameraNode;
        [SerializeField] private Transform _menuNode;

        public int TargetId { get; set; } = -1;
        public int EffectTeamId { get; set; } = -1;

        public Transform CameraNode => _cameraNode != null ? _cameraNode : transform;
        public Transform MenuNode => _menuNode != null ? _menuNode : transform;
        public Vector3 WorldPosition => transform.position;
        public ITransform WorldTransform => GetComponent<UnityTransform>() ?? gameObject.AddComponent<UnityTransform>();
        public ICharacterNodes CharacterNodes => GetComponentInChildren<ICharacterNodes>();

        private Adventure.MapEntityViewManager _viewManager;

        // A view built for a map entity takes its id and registers with the scene's views.
        [Inject]
        private void Register([InjectOptional] IMapEntity mapEntity, [InjectOptional] Adventure.MapEntityViewManager viewManager)
        {
            if (mapEntity == null || viewManager == null)
            {
                return;
            }
            TargetId = mapEntity.Id;
            _viewManager = viewManager;
            _viewManager.AddView(mapEntity.Id, this);
        }

        private void OnDestroy()
        {
            _viewManager?.RemoveView(TargetId);
        }
    }
}

namespace SongsOfConquest.Client.Entities.Adventure
{
    /// <summary>
    /// Watches the fog over a map entity and builds its view once the entity comes into sight.
    /// </summary>
    public interface IMapEntityFogActor
    {
        /// <summary>
        /// Treats the entity as in sight now, which builds its view if it has none.
        /// </summary>
        void HandleIsVisible();
    }

    /// <summary>
    /// The views of the adventure map's entities, and the fog actors of those still waiting to be
    /// seen.
    /// </summary>
    public interface IAdventureMapEntityViewManager : IMapEntityViewManager
    {
        /// <summary>
        /// Null when the entity has no fog actor.
        /// </summary>
        IMapEntityFogActor GetFogActor(int mapEntityId);
    }

    /// <summary>
    /// Keeps the views and fog actors that the map registers as it builds and removes them.
    /// </summary>
    public class MapEntityViewManager : IAdventureMapEntityViewManager
    {
        private readonly Dictionary<int, IMapEntityView> _views = new Dictionary<int, IMapEntityView>();
        private readonly Dictionary<int, IMapEntityFogActor> _fogActors = new Dictionary<int, IMapEntityFogActor>();

        public void AddView(int mapEntityId, IMapEntityView view)
        {
            _views[mapEntityId] = view;
        }

        public void RemoveView(int mapEntityId)
        {
            _views.Remove(mapEntityId);
        }

        public void AddFogActor(int mapEntityId, IMapEntityFogActor fogActor)
        {
            _fogActors[mapEntityId] = fogActor;
        }

        public void RemoveFogActor(int mapEntityId)
        {
            _fogActors.Remove(mapEntityId);
        }

        public bool HasView(int mapEntityId)
        {
            return TryGetView(mapEntityId, out _);
        }

        public IMapEntityView GetView(int mapEntityId)
        {
            return TryGetView(mapEntityId, out IMapEntityView view) ? view : null;
        }

        /// <summary>
        /// A view whose object has been destroyed counts as none.
        /// </summary>
        public bool TryGetView(int mapEntityId, out IMapEntityView view)
        {
            if (_views.TryGetValue(mapEntityId, out view) && view?.gameObject != null)
            {
                return true;
            }
            view = null;
            return false;
        }

        public IMapEntityFogActor GetFogActor(int mapEntityId)
        {
            return _fogActors.TryGetValue(mapEntityId, out IMapEntityFogActor fogActor) ? fogActor : null;
        }
    }
}
