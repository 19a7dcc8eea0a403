/*
 * Decides which UI layer takes gamepad and keyboard navigation. Layers are registered first and
 * then pushed. Only the top of the stack is left Interactable, and pushing stores the current
 * selection in the entry underneath so that popping the top can restore it. Each tick, in
 * gamepad-and-keyboard mode, it keeps a valid selection on the top layer when that layer requires
 * one. It keeps the current selection, or falls back to a remembered selection, a neighbour of the
 * last selectable, or the layer's default. Selection is only written in that input mode, and both
 * Push and Pop ask the input manager to squelch UI events on the next tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.UI
{
    public class UISelectionLayerStack : IUISelectionLayerStack, ITickable
    {
        /// <summary>
        /// LastSelected is filled only when another layer is pushed on top of this one; until then
        /// it is null.
        /// </summary>
        private struct StackEntry
        {
            public GameObject LastSelected;
            public IUISelectionLayer Layer;
        }

        private readonly IInputManager _inputManager;

        /// <summary>
        /// Selection seen on the previous tick. It is used when the EventSystem selection has been
        /// cleared and to detect an unchanged selection.
        /// </summary>
        private GameObject _lastSelectedGameObject;
        private Selectable _lastSelectable;

        private readonly List<IUISelectionLayer> _layers = new(8);
        private readonly List<StackEntry> _stack = new(8);

        [Preserve]
        public UISelectionLayerStack(IInputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public void Register(IUISelectionLayer layer)
        {
            if (layer == null) throw new ArgumentNullException(nameof(layer));
            if (_layers.Contains(layer)) throw new ArgumentException(layer + " was already registered.", nameof(layer));

            _layers.Add(layer);
            // A registered layer stays non-interactable until it is pushed.
            layer.Interactable = false;
        }

        public void Unregister(IUISelectionLayer layer)
        {
            if (layer == null) throw new ArgumentNullException(nameof(layer));
            if (!_layers.Contains(layer)) throw new ArgumentException(layer + " was not registered.", nameof(layer));

            // A layer is popped before it is removed, so the stack never holds an unregistered
            // layer.
            if (IsLayerOnStack(layer)) Pop(layer);
            _layers.Remove(layer);
        }

        public void Push(IUISelectionLayer layer)
        {
            if (layer == null) throw new ArgumentNullException(nameof(layer));
            if (!_layers.Contains(layer)) throw new ArgumentException(layer + " must be registered before it can be pushed onto the stack", nameof(layer));
            if (IsLayerOnStack(layer)) throw new ArgumentException(layer + " is already on stack.", nameof(layer));

            if (_stack.Count > 0)
            {
                var entry = _stack[^1];

                // Records the covered layer's selection so that popping the new layer can restore
                // it. StackEntry is a struct, so the copy is written back below.
                entry.LastSelected = EventSystem.current.currentSelectedGameObject;
                entry.Layer.Interactable = false;

                _stack[^1] = entry;
            }

            layer.Interactable = true;

            // The default is selected at once only when set; otherwise TickAutoSelection may
            // choose one on a later tick.
            if (layer.DefaultSelectable != null)
                SetSelectedGameObject(layer.DefaultSelectable.gameObject);

            _stack.Add(new StackEntry
            {
                LastSelected = null,
                Layer = layer
            });

            _inputManager.SquelchUIEventsNextTick();
        }

        public void Pop(IUISelectionLayer layer)
        {
            if (layer == null) throw new ArgumentNullException(nameof(layer));

            var indexOfLayer = IndexOfLayerOnStack(layer);
            if (indexOfLayer == -1) throw new ArgumentException(layer + " is not on stack.", nameof(layer));

            layer.Interactable = false;
            _stack.RemoveAt(indexOfLayer);

            GameObject newSelection = null;

            /*
             * if is popping top of stack and they're was another layer on the stack...
             */
            bool isPoppingTopOfStack = indexOfLayer == _stack.Count;
            // After RemoveAt, the removed index equals Count only if it was the top. With three
            // entries, popping index 2 leaves Count 2, so it was the top; popping index 1 does
            // not, and the selection is left alone. Index 0 on top means no layer remains.
            if (isPoppingTopOfStack && indexOfLayer != 0)
            {
                var entry = _stack[^1];

                newSelection = entry.LastSelected;
                entry.Layer.Interactable = true;
            }

            // When the last layer is popped, newSelection stays null, so the selection is cleared.
            // The null check guards the EventSystem that SetSelectedGameObject dereferences.
            if (isPoppingTopOfStack && EventSystem.current != null)
                SetSelectedGameObject(newSelection);

            _inputManager.SquelchUIEventsNextTick();
        }

        public bool IsLayerOnStack(IUISelectionLayer layer)
        {
            if (layer == null) throw new ArgumentNullException(nameof(layer));
            return IndexOfLayerOnStack(layer) != -1;
        }

        /// <summary>
        /// Matches by reference, so a layer type that overrides Equals is still found only by
        /// identity.
        /// </summary>
        private int IndexOfLayerOnStack(IUISelectionLayer layer)
        {
            for (int i = 0; i < _stack.Count; i++)
                if (ReferenceEquals(_stack[i].Layer, layer))
                    return i;

            return -1;
        }

        public void Tick()
        {
            if (_inputManager.CurrentInputMode == InputMode.GamepadAndKeyboard)
                TickAutoSelection();
        }

        private void SetSelectedGameObject(GameObject newSelection)
        {
            if (_inputManager.CurrentInputMode == InputMode.GamepadAndKeyboard)
                EventSystem.current.SetSelectedGameObject(newSelection);
        }

        private void TickAutoSelection()
        {
            // Layers whose RequiresSelectable is false, such as VirtualSelectionLayer, never have
            // a selection forced on them.
            if (EventSystem.current == null || _stack.Count == 0 || !_stack[^1].Layer.RequiresSelectable)
                return;

            var eventSystem = EventSystem.current;
            var selection = eventSystem.currentSelectedGameObject;
            var selectable = selection == null ? null : selection.GetComponent<Selectable>();

            var hasLastMemory = false;

            // When the EventSystem has lost its selection, the previous tick's choice is tried.
            // hasLastMemory marks a selection that must be written back.
            if (selection == null && _lastSelectedGameObject != null)
            {
                selection = _lastSelectedGameObject;
                selectable = _lastSelectable;

                hasLastMemory = true;
            }

            var hasValidSelection = selection != null && ValidSelectable(selectable);

            // Fast path: the EventSystem selection is valid and is the same as on the last tick.
            if (hasValidSelection && !hasLastMemory && _lastSelectedGameObject == selection)
                return;

            // When the selection became invalid, for example disabled or non-interactable,
            // neighbours of the last selectable are tried in the order right, left, down, up.
            if (!hasValidSelection && _lastSelectable != null)
            {
                selectable = FindNewSelectable(_lastSelectable);

                if (selectable != null)
                {
                    selection = selectable.gameObject;
                    hasValidSelection = hasLastMemory = true;
                }
            }

            if (!hasValidSelection)
            {
                // This reads the top of the stack, the only interactable layer.
                var layer = _stack[^1].Layer;
                var layerSelectable = layer.DefaultSelectable;

                if (ValidSelectable(layerSelectable))
                {
                    selectable = layerSelectable;
                    selection = selectable.gameObject;

                    hasValidSelection = hasLastMemory = true;
                }
            }

            // The EventSystem is written only when the selection came from memory, a neighbour or
            // the default, never when it already holds a valid selection.
            if (hasValidSelection && hasLastMemory)
                SetSelectedGameObject(selection);

            (_lastSelectedGameObject, _lastSelectable) = (selection, selectable);

            // Valid means non-null, interactable, and active and enabled in the hierarchy.
            bool ValidSelectable(Selectable selectable) => selectable != null && selectable.interactable && selectable.isActiveAndEnabled;
            Selectable FindNewSelectable(Selectable lastSelectable)
            {
                var selectable = lastSelectable.FindSelectableOnRight();
                if (ValidSelectable(selectable)) return selectable;

                selectable = lastSelectable.FindSelectableOnLeft();
                if (ValidSelectable(selectable)) return selectable;

                selectable = lastSelectable.FindSelectableOnDown();
                if (ValidSelectable(selectable)) return selectable;

                selectable = lastSelectable.FindSelectableOnUp();
                if (ValidSelectable(selectable)) return selectable;

                return null;
            }
        }

        [Conditional("ENABLE_UI_STACK_LOGGING")]
        private void DebugLog(string msg, Object ctx = null)
        {
            if (ctx != null) Debug.Log("SEL_STACK: " + msg, ctx);
            else Debug.Log("SEL_STACK: " + msg);
        }

        [Conditional("ENABLE_UI_STACK_LOGGING")]
        private void DebugLogIf(bool condition, string msg, Object ctx = null)
        {
            if (!condition) return;

            if (ctx != null) Debug.Log("SEL_STACK: " + msg, ctx);
            else Debug.Log("SEL_STACK: " + msg);
        }
    }
}
