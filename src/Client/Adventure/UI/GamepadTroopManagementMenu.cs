/*
 * Two input helpers for gamepad menus. GamepadTroopManagementMenu returns an Async from Show that
 * completes only in Hide, registers its cancel, confirm and stick callbacks at Menu1 level, and
 * keeps a focus made of a panel index and a slot index, which every input re-clamps to the slots
 * of the focused panel. Grabbing and dropping stacks are handed to GamepadGrabTroops.
 * GamepadInventoryDragAndDrop keeps a copy of the open inventories and turns each configured
 * button into an OnAction event while it is open.
 */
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
    // defence...), each shown in a troop panel. The left stick moves the focus between slots
    // (sideways) and panels (up and down); confirm grabs the focused stack and, on another slot,
    // moves, merges or swaps it there through the server; cancel lets go of the stack, else closes.
    // It stays open until the player closes it.
    public class GamepadTroopManagementMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _closeButton;
        [SerializeField] private TroopHUD[] _troopPanels;
        [SerializeField] private GamepadGrabTroops _grabTroops;

        [Inject] private IInputManager _inputManager;

        private Async _async;
        /// <summary>
        /// Run by Hide(true) before the Async completes; cleared there so it runs at most once per
        /// Show.
        /// </summary>
        private Func<Async<bool>> _onClose;
        /// <summary>
        /// _panel indexes Parents and _troopPanels; _slot may overshoot the panel's slots until
        /// Focus clamps it.
        /// </summary>
        private int _panel;
        private int _slot;
        /// <summary>
        /// The entry whose stack is held, or null while nothing is grabbed.
        /// </summary>
        private TroopHUDEntry _grabbed;

        public IReadOnlyList<TroopParentData> Parents { get; private set; } = Array.Empty<TroopParentData>();
        /// <summary>
        /// Open from Show until Hide completes the Async.
        /// </summary>
        public bool IsOpen => _async != null && !_async.IsCompleted;

        private void Awake()
        {
            if (_closeButton != null)
            {
                // Pressing the button counts as the player closing, so the close callback runs.
                _closeButton.OnClicked += () => Hide(true);
            }
        }

        public Async Show(TroopParentData? firstParent, TroopParentData? secondParent = null, TroopParentData? thirdParent = null,
            Func<Async<bool>> onClose = null)
        {
            // Reopening ends the previous session without its close callback, completing the
            // earlier Async first.
            if (IsOpen)
            {
                Hide(false);
            }

            // Missing parents are dropped, so panels fill from the first: (A, null, C) gives
            // Parents [A, C] and uses panels 0 and 1.
            Parents = new[] { firstParent, secondParent, thirdParent }.Where(parent => parent.HasValue).Select(parent => parent.Value).ToList();
            _onClose = onClose;
            _async = new Async();
            gameObject.SetActive(true);
            for (int i = 0; i < _troopPanels.Length; i++)
            {
                // Panels beyond the parent count are hidden.
                _troopPanels[i].gameObject.SetActive(i < Parents.Count);
                if (i < Parents.Count)
                {
                    _troopPanels[i].SetOwner(Parents[i].ParentId, Parents[i].ParentType);
                }
            }
            // Each Show starts on the first slot of the first panel with nothing grabbed.
            _panel = 0;
            _slot = 0;
            _grabbed = null;
            _inputManager?.AddInputCallback(InputLevel.Menu1, InputActions.UI.Cancel, HandleCancel);
            _inputManager?.AddInputCallback(InputLevel.Menu1, InputActions.UI.Confirm, HandleConfirm);
            _inputManager?.AddInputCallback(InputLevel.Menu1, new StickCallback(InputActions.UI.Navigate, HandleNavigate));
            Focus();
            return _async;
        }

        // The slots of the focused panel.
        private List<TroopHUDEntry> Entries()
        {
            var entries = new List<TroopHUDEntry>();
            // Guards against a panel index beyond the assigned panels; the list is then empty and
            // Focus returns null.
            if (_panel < _troopPanels.Length)
            {
                _troopPanels[_panel].FillWithAllActiveEntries(entries);
            }
            return entries;
        }

        private TroopHUDEntry Focus()
        {
            List<TroopHUDEntry> entries = Entries();
            if (entries.Count == 0)
            {
                return null;
            }
            // Clamping here absorbs overshoot from navigation: with 3 slots and _slot at 2, moving
            // right makes it 3 and this brings it back to 2; a slot index left over from a panel
            // with more slots is handled the same way.
            _slot = Mathf.Clamp(_slot, 0, entries.Count - 1);
            TroopHUDEntry entry = entries[_slot];
            // The entry's selectable is preferred as the selected object, falling back to the
            // entry's own object.
            UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(entry.GetSelectable() != null ? entry.GetSelectable().gameObject : entry.gameObject);
            return entry;
        }

        private void HandleNavigate(Vector2 direction)
        {
            // The larger axis decides, ties going sideways: (0.7, 0.7) moves one slot, (0.2, -0.9)
            // moves one panel.
            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
            {
                _slot += Math.Sign(direction.x);
            }
            else
            {
                // Stick up lowers the panel index and down raises it, clamped to the panels in
                // use; Max keeps the upper bound at 0 when Parents is empty.
                _panel = Mathf.Clamp(_panel - Math.Sign(direction.y), 0, Mathf.Max(0, Parents.Count - 1));
            }
            TroopHUDEntry entry = Focus();
            // While a stack is held, the focused slot becomes the grab's target as the focus
            // moves.
            if (_grabbed != null && entry != null)
            {
                _grabTroops.SetGamepadGrabSelected(entry);
            }
        }

        private void HandleConfirm()
        {
            TroopHUDEntry entry = Focus();
            if (entry == null)
            {
                return;
            }
            // The first confirm only grabs, and only from a slot holding a troop stack; confirming
            // an empty slot with nothing held does nothing.
            if (_grabbed == null)
            {
                if (entry.Troop != null)
                {
                    _grabbed = entry;
                    _grabTroops.BeginGamepadGrab(entry, entry.Troop.Stats.Size);
                }
                return;
            }
            // The second confirm aims the held stack at the focused slot before ending the grab,
            // even when that is the slot it came from.
            _grabTroops.SetGamepadGrabSelected(entry);
            _grabTroops.EndGamepadGrab();
            _grabbed = null;
        }

        private void HandleCancel()
        {
            if (_grabbed != null)
            {
                // The held entry is restored to full opacity before the grab is cancelled.
                _grabbed.TrySetEntryAlpha(1f);
                _grabTroops.CancelGamepadGrab();
                _grabbed = null;
                return;
            }
            Hide(true);
        }

        // Closes the screen; the close callback runs first when the player closed it.
        public void Hide(bool runCloseCallback)
        {
            gameObject.SetActive(false);
            // Hiding and unregistering happen even when the screen is already closed; only the
            // completion below is skipped.
            _inputManager?.Unregister(this);
            if (!IsOpen)
            {
                return;
            }

            // The Async and callback are taken into locals and _onClose is cleared before anything
            // runs, so the callback fires at most once.
            Async async = _async;
            Func<Async<bool>> onClose = _onClose;
            _onClose = null;
            if (runCloseCallback && onClose != null)
            {
                // The callback's boolean result is ignored; the Async completes once the
                // callback's own Async finishes, whatever it returns.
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
        /// <summary>
        /// Each field names the action for one command; null leaves that command without a button.
        /// </summary>
        public struct Inputs
        {
            public ActionReference? equip;
            public ActionReference? drop;
            public ActionReference? destroy;
        }

        /// <summary>
        /// A new value on each read: confirm equips, and the two extra gamepad buttons drop and
        /// destroy.
        /// </summary>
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
            // Copied, so later changes to the caller's list do not change this one.
            _inventories.AddRange(inventories);
            // Level and CurrentInputs are set before Register, which reads Level when adding each
            // callback.
            Level = level;
            CurrentInputs = inputs ?? DefaultInputs;
            IsOpen = true;
            Register(CurrentInputs.equip);
            Register(CurrentInputs.drop);
            Register(CurrentInputs.destroy);
        }

        public void Close()
        {
            // The registered callbacks stay with the input manager; each checks IsOpen, so none
            // raises OnAction while closed.
            IsOpen = false;
            _inventories.Clear();
        }

        private void Register(ActionReference? action)
        {
            if (action == null)
            {
                return;
            }

            // The unwrapped reference is captured by the callback and passed to OnAction.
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
