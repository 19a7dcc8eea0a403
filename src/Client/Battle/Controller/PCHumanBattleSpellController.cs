/*
 * Handles mouse input for battle spells on PC. The primary click targets a tile or troop for
 * bacteria, teleport and summon spells. It takes the troop from a troop-queue entry under the
 * cursor when there is one, otherwise from the map. The secondary click cancels the cast. Click
 * handlers are added in Initialize and removed in Dispose.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.AreaOfEffect;
using SongsOfConquest.Client.Battle.HUD;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Object = UnityEngine.Object;
namespace SongsOfConquest.Client.Battle.Controller
{
    public class PCHumanBattleSpellController : AbstractHumanBattleSpellController {
        [Inject] private readonly ICartographyConverter _converter;
        [Inject] private readonly ICameraLookup _camera;
        
        /// <summary>
        /// Clicks are ignored in the Free state and once the battle is no longer active.
        /// </summary>
        private bool               CanUseInput     => CommonBattleFacade.IsBattleActive && CurrentState     != State.Free;

        [Inject]
        public PCHumanBattleSpellController() { }

        public override void Initialize() {
            base.Initialize();
            _inputManager.Screen.Primary.OnClick    += HandlePrimaryClick;
            _inputManager.Screen.Secondary.OnClick  += HandleSecondaryClick;
        }
        public override void Dispose() {
            _inputManager.Screen.Primary.OnClick   -= HandlePrimaryClick;
            _inputManager.Screen.Secondary.OnClick -= HandleSecondaryClick;

            base.Dispose();
        }
        #region Input Callbacks
        /// <summary>
        /// Registers the exit-menu hotkey at the global normal input level, handled by
        /// HandleHotkeyExitMenu.
        /// </summary>
        protected override void SetInputCallback() {
            _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.UI.ExitMenu, HandleHotkeyExitMenu);
        }

        #endregion
        #region Mouse Clicks

        private void HandlePrimaryClick() {
            IBattleTroopState troop = null;
            // The queue entry is read before the CanUseInput check but is only used once the
            // checks below pass.
            if (_inputManager.Screen.Primary.IsOverUI) {
                ITroopQueueSpellReactor entry = GetEntryUnderCursor(_inputManager.Screen.Primary.Position);
                if (entry != null) {
                    troop = CommonBattleFacade.Troops.Get(entry.TroopId);
                }
            }
            if (!CanUseInput) {
                return;
            }

            // Only these three casting states accept a targeting click; any other non-Free state
            // returns here.
            switch (CurrentState) {
                case State.CastingBacteriaSpell: {
                    break;
                }
                case State.CastingTeleportSpell: {
                    break;
                }
                case State.CastingSummonSpell: {
                    break;
                }
                default: {
                    return;
                }
            }
            Camera camera = _camera.GetBrainCamera();
            // The ray is cast from the primary pointer position.
            Vector2    mousePos = _inputManager.Screen.Primary.Position;
            // A missed raycast ends the click unless a queue entry supplied a troop, whose
            // position is used instead.
            if (!_converter.Raycast(camera.ScreenPointToRay(new Vector3(mousePos.x, mousePos.y)), out int2 pos, out _)) {
                if (troop == null) {
                    return;
                }
            }
            // Without a queue entry, the troop on the tile under the mouse is looked up. Any troop
            // found replaces the target with its own Position. Example: a queue entry for a troop
            // at (3, 5) sends (3, 5) even if the ray hit elsewhere.
            if(troop == null) {
                Vector2Int tile = _controllerUtility.GetTileAtMousePos();
                troop = _controllerUtility.GetTroopAtTile(tile);
            }
            
            if (troop != null) {
                pos = troop.Position.ToInt2();
            }
            switch (CurrentState) {
                case State.CastingBacteriaSpell: {
                    HandleCastBacteriaSpellClick(pos);
                    break;
                }
                case State.CastingTeleportSpell: {
                    HandleCastTeleportSpellClick(pos);
                    break;
                }
                case State.CastingSummonSpell: {
                    HandleCastSummonSpellClick(pos);
                    break;
                }
            }
        }

        /// <summary>
        /// Casts a UI ray at the screen position through the current EventSystem. It returns the
        /// first hit object, in RaycastAll's sorted order, that has a troop-queue spell reactor
        /// component, or null when none does.
        /// </summary>
        public static ITroopQueueSpellReactor GetEntryUnderCursor(Vector2 pos) {
            var data = new PointerEventData(EventSystem.current) {
                position = pos
            };
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, raycastResults);
                    
            for (int index = 0; index < raycastResults.Count; index++) {
                RaycastResult raycastResult = raycastResults[index];
                ITroopQueueSpellReactor entry = raycastResult.gameObject.GetComponent<ITroopQueueSpellReactor>();
                if (entry != null) {
                    return entry;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Runs the same search as GetEntryUnderCursor, but for the current troop's spell UI
        /// component.
        /// </summary>
        public static BattleHUDCurrentTroopSpellUI GetCurrentEntryUnderCursor(Vector2 pos) {
            var data = new PointerEventData(EventSystem.current) {
                position = pos
            };
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, raycastResults);
                    
            for (int index = 0; index < raycastResults.Count; index++) {
                RaycastResult raycastResult = raycastResults[index];
                BattleHUDCurrentTroopSpellUI entry = raycastResult.gameObject.GetComponent<BattleHUDCurrentTroopSpellUI>();
                if (entry != null) {
                    return entry;
                }
            }
            return null;
        }
        /// <summary>
        /// A right click during a cast hands over to HandleSpellCastCancelled; in the Free state it
        /// does nothing.
        /// </summary>
        private void HandleSecondaryClick() {
            if (!CanUseInput) {
                return;
            }

            HandleSpellCastCancelled();
        }

        #endregion
    }
}
