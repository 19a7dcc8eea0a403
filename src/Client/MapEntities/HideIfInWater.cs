/*
 * Deactivates its game object when any of the entity's blocking cells lies on water, and activates
 * it otherwise. The blocking offsets and position come from the runtime map entity or from the
 * level editor entity. Each offset is added to the position and looked up in the map manager's
 * water data. The check runs once at injection, and again on every editor change event until
 * destroy unsubscribes it.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using SongsOfConquest.LevelEditor;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class HideIfInWater : MonoBehaviour, ILevelEditorInjectable
    {
        [InjectOptional] protected IMapEntity _mapEntity;

        //editor
        [InjectOptional] private ILevelEditorMapEntity _editorEntity;
        [InjectOptional] private IMapManager _mapManager;

        [Inject]
        public void Initialize()
        {
            CheckAndUpdate();
            if (_editorEntity != null)
            {
                _editorEntity.OnEntityChanged += CheckAndUpdate;
            }
        }

        private void OnDestroy()
        {
            if (_editorEntity != null)
            {
                _editorEntity.OnEntityChanged -= CheckAndUpdate;
            }
        }

        private void CheckAndUpdate()
        {
            Vector2Int[] blocking = null;
            if (_mapEntity != null)
            {
               blocking = _mapEntity.GetComponent<ILocationComponent>().LocalBlockingPoints;
            }

            // Editor values are read after the runtime ones, so they win when both sources are
            // injected.
            if (_editorEntity != null)
            {
                blocking = _editorEntity.GetLocalBlockingPoints();
            }

            // With no source of blocking points nothing is changed, and the object keeps its
            // current active state.
            if (blocking == null)
            {
                return;
            }
            
            var pos = Vector2Int.zero;
            if (_mapEntity != null)
            {
                pos = _mapEntity.Position;
            }

            if (_editorEntity != null)
            {
                pos = _editorEntity.Position;
            }

            for (var i = 0; i < blocking.Length; i++)
            {
                // One positive water value is enough to hide the object; for example, position
                // (10,4) with offset (1,0) checks cell (11,4).
                if (_mapManager.GetWater(pos + blocking[i]) > 0)
                {
                    Hide();
                    return;
                }
            }

            Show();
        }

        private void Show()
        {
            gameObject.SetActive(true);
        }

        private void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
