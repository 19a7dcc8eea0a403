using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.HUD;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.View;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.Battle.Controller
{
    public class HumanBattleControllerUtility : IHumanBattleControllerUtility
    {
        private IInputManager _inputManager;
        private ICartographyConverter _converter;
        private IClientBattleFacade _battleFacade;
        private ICameraLookup _camera;
        private IObjectRaycaster _objectRaycaster;
        private Vector2Int _invalidTilePosition = new Vector2Int(-1, -1);

        public HumanBattleControllerUtility(IInputManager inputManager, ICartographyConverter converter, IClientBattleFacade battleFacade, ICameraLookup camera, IObjectRaycaster objectRaycaster)
        {
            _inputManager = inputManager;
            _converter = converter;
            _battleFacade = battleFacade;
            _camera = camera;
            _objectRaycaster = objectRaycaster;
        }

        /// <summary>
        /// Raycast against colliders to see if a collider horizontal plane is nearer than the ground plane.
        /// This is used for interacting with debris on upper map levels
        /// If there's no collider near the pointer, try a horizontal plane at y=0
        /// We assume debris is always on the top level so we don't need to handle levels &lt; 1
        /// </summary>
        public Vector2Int GetTileAtMousePos(bool useDepth = true)
        {
            // Stays at (-1, -1) unless a raycast hits, so every miss returns the same invalid
            // marker.
            Vector2Int tilePosition = _invalidTilePosition;

            if (useDepth)
            {
                //raycast to see if there is a collider in the way that we want instead of the ground plane
                //collider's being a horizontal plane
                Ray mousePos = _camera.GetBrainCamera().ScreenPointToRay(_inputManager.Screen.Primary.Position);
                if (_objectRaycaster.RaycastPoint(mousePos, _converter, out Vector2Int foundTile))
                {
                    tilePosition = foundTile;
                }
                
                //if we had a horizontal place raycast hit, skip the ground plane raycast or it'll try another raycast and override with the ground plane
                if (tilePosition != _invalidTilePosition)
                {
                    return tilePosition;
                }
            }
            
            // Ground fallback: the ray uses the pointer's x and y with z forced to 0, and a miss
            // leaves position at (-1, -1), so callers must treat that value as "no tile".
            if (!_converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(new Vector3(_inputManager.Screen.Primary.Position.x, _inputManager.Screen.Primary.Position.y, 0)), out Unity.Mathematics.int2 position, out _))
            {
                position = new Unity.Mathematics.int2(_invalidTilePosition.x, _invalidTilePosition.y);
            }
            tilePosition = position.ToVector2Int();

            return tilePosition;
        }

        public IBattleTroopState GetTroopAtTile(Vector2Int tile)
        {
            // The lookup is made from the current team's point of view, so the result can differ
            // between teams for the same tile.
            var troop = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, tile);

            // A dead troop still found on the tile is reported as no troop, so callers never
            // target corpses.
            if (troop != null && !troop.GetIsAlive())
            {
                return null;
            }

            return troop;
        }

        public IMapEntity GetMapEntityAtTile(Vector2Int tile)
        {
            var mapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, tile);

            // Only entities with a health component count; anything else on the tile returns null,
            // as an empty tile does.
            if (mapEntity != null && mapEntity.HasComponent<IHealthComponent>())
            {
                return mapEntity;
            }

            return null;
        }

        /// <summary>
        /// Get the highest sorted battle hud troop entry under the cursor position
        /// </summary>
        public static IBattleHUDTroopEntry GetEntryUnderCursor(Vector2 pos)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = pos;
            List<RaycastResult> raycastResults = new List<RaycastResult>();

            // RaycastAll sorts the hits front to back, so the first entry found is the topmost one
            // drawn.
            EventSystem.current.RaycastAll(data, raycastResults);

            for (int index = 0; index < raycastResults.Count; index++)
            {
                var result = raycastResults[index];
                // UI elements without a troop entry, such as overlays above it, are skipped
                // instead of blocking the lookup.
                var entry = result.gameObject.GetComponent<IBattleHUDTroopEntry>();

                if (entry != null)
                {
                    return entry;
                }
            }

            return null;
        }
    }
}
