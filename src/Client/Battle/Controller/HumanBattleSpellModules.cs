/*
 * Turns a player's pick into a spell target for whichever casting state the spell controller is
 * in. The mouse module uses the tile under the pointer on a primary click. The gamepad module uses
 * the controller's CurrentHoverTile when the cursor confirm is pressed. Both go through
 * PickTarget, which replaces the tile with the troop's own position when a troop is found there.
 */
using System;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Zenject;
using SpellState = SongsOfConquest.Client.Battle.Controller.AbstractHumanBattleSpellController.State;

namespace SongsOfConquest.Client.Battle.Controller
{
    // Mouse and keyboard input for spell targeting: while a spell is aimed, a primary click on the
    // battlefield picks the tile under the pointer (a troop's own tile when a troop stands there).
    public class MouseKeyboardHumanBattleSpellModule : IInitializable, IDisposable
    {
        [Inject] protected readonly IInputManager _inputManager;
        [Inject] protected readonly IClientBattleFacade _battleFacade;
        [Inject] protected readonly IHumanBattleSpellController _battleSpellController;
        [Inject] protected readonly IHumanBattleControllerUtility _controllerUtility;

        public void Initialize()
        {
            // The click event is subscribed for the module's whole life; the handler filters out
            // clicks that should not count.
            _inputManager.Screen.Primary.OnClick += HandlePrimaryClick;
        }

        public void Dispose()
        {
            _inputManager.Screen.Primary.OnClick -= HandlePrimaryClick;
        }

        private void HandlePrimaryClick()
        {
            // Clicks on UI and clicks outside an active battle never reach targeting.
            if (!_battleFacade.IsBattleActive || _inputManager.Screen.Primary.IsOverUI)
            {
                return;
            }

            PickTarget(_battleSpellController, _controllerUtility, _controllerUtility.GetTileAtMousePos());
        }

        public static void PickTarget(IHumanBattleSpellController spellController, IHumanBattleControllerUtility utility, Vector2Int tile)
        {
            IBattleTroopState troop = utility.GetTroopAtTile(tile);
            // Clicking any tile where the utility finds a troop gives that troop's Position.
            // Clicking the same troop twice therefore gives the same tile, which the controller
            // then drops as a duplicate.
            Vector2Int position = troop != null ? troop.Position : tile;
            // In None or Free the pick is ignored.
            switch (spellController.CurrentState)
            {
                case SpellState.CastingBacteriaSpell:
                    spellController.HandleCastBacteriaSpellClick(position);
                    break;
                case SpellState.CastingTeleportSpell:
                    spellController.HandleCastTeleportSpellClick(position);
                    break;
                case SpellState.CastingSummonSpell:
                    spellController.HandleCastSummonSpellClick(position);
                    break;
            }
        }
    }

    // Gamepad input for spell targeting: while a spell is aimed, the cursor confirm picks the tile
    // under the gamepad cursor.
    public class GamepadHumanBattleSpellModule : IInitializable, IDisposable
    {
        [Inject] protected readonly IInputManager _inputManager;
        [Inject] protected readonly IClientBattleFacade _battleFacade;
        [Inject] protected readonly IHumanBattleSpellController _battleSpellController;
        [Inject] protected readonly IHumanBattleControllerUtility _controllerUtility;

        public void Initialize()
        {
            // Registered for the module's whole life, unlike the controller's exit key, which is
            // only registered while aiming.
            _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.Gamepad.CursorConfirm, HandleCursorConfirm);
        }

        public void Dispose()
        {
            _inputManager.Unregister(this);
        }

        private void HandleCursorConfirm()
        {
            if (_battleFacade.IsBattleActive)
            {
                // The hover tile must be kept current through CurrentHoverTile or SetCurrentTile;
                // this module only reads it. No over-UI check is made here.
                MouseKeyboardHumanBattleSpellModule.PickTarget(_battleSpellController, _controllerUtility, _battleSpellController.CurrentHoverTile);
            }
        }
    }
}
