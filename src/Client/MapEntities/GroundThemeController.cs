/*
 * Shows the ground variant of a map object that matches the terrain theme under it. Refresh takes
 * the tile position from the runtime entity, or from the level-editor entity when there is no
 * runtime one. It asks the map manager for that tile's theme and pushes the resulting faction to
 * every IGroundThemeNode beneath this object. Editor objects also refresh on each edit and on map
 * changes at their tile, and OnDestroy removes those subscriptions.
 */
using System.Linq;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.LevelEditor;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class GroundThemeController : AbstractMapEntityBehaviourController, ILevelEditorInjectable
    {
        [Inject]
        private IMapManager _mapManager;
        [InjectOptional] private IMapEntity _runtimeEntity;
        [InjectOptional] private ILevelEditorMapEntity _editorEntity;

        [SerializeField] private FactionTypes _faction = FactionTypes.Neutral;
        private FactionTypes _previousFaction = FactionTypes.Neutral;

        [Inject]
        public void Initialize()
        {
            if (_runtimeEntity != null)
                Refresh();

            if (_editorEntity != null)
            {
                _editorEntity.OnEntityChanged += Refresh;
                _mapManager.OnChanged += HandleMapChanged;
                Refresh();
            }
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            Refresh();
        }

        private void HandleMapChanged(Vector2Int[] positions)
        {
            // Map edits that do not include this object's own tile are ignored.
            if (!positions.Contains(_editorEntity.Position)) return;
            Refresh();
        }

        private void Refresh()
        {
            var position = _runtimeEntity?.Position ?? _editorEntity.Position;
            // The theme index is shifted by one into the enum, so a theme of 0 becomes the
            // FactionTypes member whose value is 1.
            var theme = (FactionTypes)(_mapManager.GetTheme(position) + 1);
            SetFaction(theme);
        }

        private void SetFaction(FactionTypes value)
        {
            _faction = _previousFaction = value;
            // Inactive children are included because GroundThemeNode deactivates its own object;
            // without this, a node hidden once could never be shown again.
            var nodes = gameObject.GetComponentsInChildren<IGroundThemeNode>(true);
            foreach (var node in nodes)
                node.SetFaction(value);
        }

        public override void OnDestroy()
        {
            if (_editorEntity != null)
            {
                _editorEntity.OnEntityChanged -= Refresh;
                _mapManager.OnChanged -= HandleMapChanged;
            }

            base.OnDestroy();
        }
    }
}
