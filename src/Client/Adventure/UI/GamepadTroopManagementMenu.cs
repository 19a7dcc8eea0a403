using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    // The gamepad screen for moving troops between up to three holders (commanders, a town's
    // defence...). It stays open until the player closes it.
    public class GamepadTroopManagementMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _closeButton;

        [Inject] private IInputManager _inputManager;

        private Async _async;
        private Func<Async<bool>> _onClose;

        public IReadOnlyList<TroopParentData> Parents { get; private set; } = Array.Empty<TroopParentData>();
        public bool IsOpen => _async != null && !_async.IsCompleted;

        private void Awake()
        {
            if (_closeButton != null)
            {
                _closeButton.OnClicked += () => Hide(true);
            }
        }

        public Async Show(TroopParentData? firstParent, TroopParentData? secondParent = null, TroopParentData? thirdParent = null,
            Func<Async<bool>> onClose = null)
        {
            if (IsOpen)
            {
                Hide(false);
            }

            Parents = new[] { firstParent, secondParent, thirdParent }.Where(parent => parent.HasValue).Select(parent => parent.Value).ToList();
            _onClose = onClose;
            _async = new Async();
            gameObject.SetActive(true);
            _inputManager?.AddInputCallback(InputLevel.Menu1, InputActions.UI.Cancel, () => Hide(true));
            return _async;
        }

        // Closes the screen; the close callback runs first when the player closed it.
        public void Hide(bool runCloseCallback)
        {
            gameObject.SetActive(false);
            if (!IsOpen)
            {
                return;
            }

            Async async = _async;
            Func<Async<bool>> onClose = _onClose;
            _onClose = null;
            if (runCloseCallback && onClose != null)
            {
                onClose().Wait(_ => async.Complete());
            }
            else
            {
                async.Complete();
            }
        }
    }

    // Gamepad buttons for moving artifacts between open inventories: equip, drop and destroy,
    // each of which can be turned off by leaving it null.
    public class GamepadInventoryDragAndDrop
    {
        public struct Inputs
        {
            public ActionReference? equip;
            public ActionReference? drop;
            public ActionReference? destroy;
        }

        public static Inputs DefaultInputs => new Inputs
        {
            equip = InputActions.UI.Confirm,
            drop = InputActions.Gamepad.UIExtraButton1,
            destroy = InputActions.Gamepad.UIExtraButton2
        };

        private readonly IInputManager _inputManager;
        private readonly List<InventoryHUD> _inventories = new List<InventoryHUD>();

        public event Action<ActionReference> OnAction;

        public GamepadInventoryDragAndDrop(IInputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public bool IsOpen { get; private set; }
        public InputLevel Level { get; private set; }
        public Inputs CurrentInputs { get; private set; }
        public IReadOnlyList<InventoryHUD> Inventories => _inventories;

        public void Open(List<InventoryHUD> inventories, InputLevel level, Inputs? inputs = null)
        {
            _inventories.Clear();
            _inventories.AddRange(inventories);
            Level = level;
            CurrentInputs = inputs ?? DefaultInputs;
            IsOpen = true;
            Register(CurrentInputs.equip);
            Register(CurrentInputs.drop);
            Register(CurrentInputs.destroy);
        }

        public void Close()
        {
            IsOpen = false;
            _inventories.Clear();
        }

        private void Register(ActionReference? action)
        {
            if (action == null)
            {
                return;
            }

            ActionReference reference = action.Value;
            _inputManager.AddInputCallback(Level, reference, () =>
            {
                if (IsOpen)
                {
                    OnAction?.Invoke(reference);
                }
            });
        }
    }
}
