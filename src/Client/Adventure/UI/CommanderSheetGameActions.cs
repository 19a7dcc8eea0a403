/*
 * Shows a commander's available game actions as pooled buttons sorted by ActionHUDIndex, and runs
 * the one that is clicked. Awake builds the pool, so SetOwner depends on Awake having run first.
 * SetOwner despawns all buttons, then spawns one button per action. The pool's despawn handler
 * clears each button's OnClicked, so a reused button keeps no old handler. A click records the
 * button and passes it to ExecuteDelayedAction, either at once or after the confirm popup returns
 * true.
 */
using System;
using System.Linq;
using SongsOfConquest.Basic;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Sound;
using SongsOfConquest.Common.GameActions;
using Fennelia.Sound;
using Fennelia.Utilities;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    public partial class CommanderSheetGameActions : MonoBehaviour
    {
        public Action OnGameActionExecuted;

        [SerializeField]
        MiniMenuActionButton _actionButtonPrefab;

        [Inject]
        DiContainer _container;
        [Inject]
        IClientAdventureFacade _facade;
        [Inject]
        ISoundManager _soundManager;
        [Inject]
        ConfirmPopup _confirmPopup;
        [Inject]
        IAsyncTaskProcessor _taskProcessor;
        [Inject]
        ITime _time;

        /// <summary>
        /// Created in Awake under this object's transform using the injected container, and set to
        /// null in OnDestroy.
        /// </summary>
        SimpleGameObjectPool<MiniMenuActionButton> _buttonPool;
        MiniMenuActionButton _currentButton;

        void Awake()
        {
            _buttonPool = new SimpleGameObjectPool<MiniMenuActionButton>(_actionButtonPrefab, transform, _container);
            _buttonPool.OnDespawned += HandleButtonDespawned;
        }

        void OnDestroy()
        {
            // Despawns the buttons before unsubscribing, so the handler still clears OnClicked on
            // every live button.
            _buttonPool.DespawnAll();
            _buttonPool.OnDespawned -= HandleButtonDespawned;
            _buttonPool = null;
        }

        static void HandleButtonDespawned(MiniMenuActionButton button)
        {
            // Assigning null removes every subscriber, including the HandleActionClicked added in
            // SetOwner.
            button.OnClicked = null;
        }

        public void SetOwner(int commanderId)
        {
            _buttonPool.DespawnAll();
            // Actions with indices 3, 1 and 2 get their buttons spawned in the order 1, 2, 3.
            foreach (var action in _facade.Commanders.GetAvailableActions(commanderId)
                .OrderBy(x => x.ActionHUDIndex)
                .ToArray())
            {
                var button = _buttonPool.Spawn();
                button.SetAction(action);
                // The despawn handler reset this delegate, so each spawn leaves exactly one
                // subscription.
                button.OnClicked += HandleActionClicked;
            }
        }

        void HandleActionClicked(MiniMenuActionButton button)
        {
            // Recorded before any confirmation, so it stays set even when the player declines.
            _currentButton = button;
            if (button.GameAction.RequiresConfirmation)
            {
                _confirmPopup.Show(
                        button.GameAction.RequiresConfirmationHeaderKey,
                        button.GameAction.RequiresConfirmationDescriptionKey,
                        button.transform.position,
                        true
                    )
                    .Wait(confirmed =>
                    {
                        // When the player declines, the action does not run, and _currentButton
                        // still refers to this button.
                        if (!confirmed) return;
                        ExecuteDelayedAction(button);
                    });
            }
            else
            {
                ExecuteDelayedAction(button);
            }
        }
    }
}
