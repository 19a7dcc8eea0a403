/*
 * Shows two spell overlays on the HUD entry for the troop whose turn it is: a highlight while that
 * troop is hovered as a spell target, and a marker while it is set as one. Start subscribes to HUD
 * signals and button hover events, and OnDestroy removes the same handlers. Each targeting handler
 * compares the signalled troop with the facade's current troop at the moment the signal arrives.
 * Hovering the button passes the current troop id to the grid manager as its hover troop.
 */
namespace SongsOfConquest.Client.Battle.HUD
{
    using UnityEngine.UI;
    using UnityEngine;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Common.Units;
    using Zenject;
    using SongsOfConquest.Client.UI;
    using Fennelia.Utilities;
    using SongsOfConquest.Client.InputManagement;

    public class BattleHUDCurrentTroopSpellUI : MonoBehaviour, IBattleHUDTroopEntry
    {
        [SerializeField] private Image _spellHighlight;
        [SerializeField] private Image _spellTarget;
        [SerializeField] private UIButton _button;

        [InjectOptional] private IClientBattleFacade _battleFacade;
        [Inject] private IBattleHudSignals _hudSignals;
        [Inject] private IBattleGridManager _battleGridManager;
        [Inject] private IInputManager _inputManager;

        /// <summary>
        /// Read from the facade on every access, so it follows turn changes instead of a stored id.
        /// </summary>
        public int TroopId => _battleFacade.Troops.Current.Id;

        void Start()
        {
            _hudSignals.OnSetSpellTarget += HandleSetSpellTarget;
            _hudSignals.OnClearSpellTargets += HandleClearSpellTargets;
            _hudSignals.OnEndHoverSpellTarget += HandleEndHoverSpellTarget;
            _hudSignals.OnBeginHoverSpellTarget += HandleBeginHoverSpellHarget;

            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;

            // Both overlays start hidden until a signal naming the current troop shows them.
            _spellHighlight.gameObject.SetActive( false );
            _spellTarget.gameObject.SetActive( false );
        }

        private void HandleHoverExit( IUIButton obj )
        {
            _battleGridManager.ClearHoverTroop();
        }

        private void HandleHoverEnter( IUIButton obj )
        {
            _battleGridManager.SetHoverTroop( _battleFacade.Troops.Current.Id );
        }

        void OnDestroy()
        {
            // Mirrors Start so the shared signal objects stop calling into this destroyed
            // component.
            _hudSignals.OnSetSpellTarget -= HandleSetSpellTarget;
            _hudSignals.OnClearSpellTargets -= HandleClearSpellTargets;
            _hudSignals.OnEndHoverSpellTarget -= HandleEndHoverSpellTarget;
            _hudSignals.OnBeginHoverSpellTarget -= HandleBeginHoverSpellHarget;

            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;
        }

        private void HandleBeginHoverSpellHarget( IBattleTroopState troop )
        {
            // Signals naming any other troop leave the highlight as it is.
            if( troop == _battleFacade.Troops.Current )
            {
                _spellHighlight.gameObject.SetActive( true );
            }
        }

        private void HandleEndHoverSpellTarget()
        {
            // While the primary pointer is over UI the highlight stays on, so moving from the grid
            // onto the HUD keeps it visible.
            if( !_inputManager.Screen.Primary.IsOverUI )
            {
                _spellHighlight.gameObject.SetActive( false );
            }
        }

        private void HandleClearSpellTargets()
        {
            // Hides the marker for any clear signal, with no troop check, unlike setting it.
            _spellTarget.gameObject.SetActive( false );
        }

        private void HandleSetSpellTarget( IBattleTroopState troop )
        {
            if( troop == _battleFacade.Troops.Current )
            {
                _spellTarget.gameObject.SetActive( true );
            }
        }
    }
}
