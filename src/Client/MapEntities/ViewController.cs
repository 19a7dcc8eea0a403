/*
 * Shows or hides child ViewNode content to match the view type of the entity's view component,
 * falling back to HeroScene when there is no such component. It reacts to the component's
 * OnTypeSet event. Updates are skipped while fog hides the entity, so the type is applied again
 * when the fog status turns visible. ExecuteInEditMode makes OnEnable run this setup in the editor
 * as well.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;
using ViewType = SongsOfConquest.Common.Entities.ViewComponent.ViewType;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class ViewController : AbstractMapEntityBehaviourController
    {
        [Inject] private IMapEntity _mapEntity;
        private IViewComponent _viewComponent;
        [SerializeField]
        public ViewType _type = ViewType.HeroScene;

        private ViewType _previousType;


        [Inject]
        public void Initialize()
        {
            if (_mapEntity != default && _mapEntity.TryGetComponent<IViewComponent>(out var viewComponent))
            {
                _viewComponent = viewComponent;
                _viewComponent.OnTypeSet += SetType;
            }

            Refresh();
        }

        /// <summary>
        /// Also runs on each enable, including in edit mode, where _mapEntity may be null and
        /// HeroScene is applied.
        /// </summary>
        private void OnEnable()
        {
            Initialize();
        }

        private void Refresh()
        {
            if (_viewComponent != default)
            {
                SetType(_viewComponent.Type);
            }
            else
            {
                SetType(ViewType.HeroScene);
            }
        }

        private void SetType(ViewType newType)
        {
            // Skipped while the entity is not visible through fog. HandleFogStatusChanged calls
            // Refresh once it becomes visible.
            if (FogStatus != FogAffectableStatus.Visible) return;

            // Unity's overloaded equality reports a destroyed component as null, so an event that
            // arrives after destruction stops here.
            if (this == null || gameObject == null) return;
            _type = newType;
            _previousType = _type;

            var viewNodes = gameObject.GetComponentsInChildren<ViewNode>();
            for (int i = 0; i < viewNodes.Length; i++)
            {
                var node = viewNodes[i];
                if (node == null)
                {
                    continue;
                }
                
                // A node is shown when its flags share any bit with newType. For example, a node
                // flagged for two types stays visible when either type is set.
                node.SetVisibile((node.IsVisibleForTypes & newType) != 0);
            }
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Visible)
            {
                Refresh();
            }
        }

        public override void OnDestroy()
        {
            if (_viewComponent != default)
            {
                _viewComponent.OnTypeSet -= SetType;
            }

            base.OnDestroy();
        }
    }
}
