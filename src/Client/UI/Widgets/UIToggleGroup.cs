using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Toggles of which exactly one is on. Turning a toggle on turns the others off and raises
    /// OnToggleValueUpdated with its index; the toggle that is on cannot be turned off directly.
    /// </summary>
    public class UIToggleGroup : MonoBehaviour
    {
        [SerializeField] private List<UIToggle> _toggles = new List<UIToggle>();

        private readonly List<Action> _handlers = new List<Action>();
        private int _activeIndex = -1;
        private bool _updating;

        public Action<int> OnToggleValueUpdated { get; set; }

        private void Awake()
        {
            for (int i = 0; i < _toggles.Count; i++)
            {
                int index = i;
                Action handler = () => HandleToggleChanged(index);
                _handlers.Add(handler);
                _toggles[i].OnToggleValueChanged += handler;
            }
        }

        private void OnDestroy()
        {
            for (int i = 0; i < _handlers.Count; i++)
            {
                _toggles[i].OnToggleValueChanged -= _handlers[i];
            }
            _handlers.Clear();
        }

        public void SetActiveToggle(int index)
        {
            if (index < 0 || index >= _toggles.Count)
            {
                return;
            }
            _activeIndex = index;
            _updating = true;
            for (int i = 0; i < _toggles.Count; i++)
            {
                _toggles[i].ToggleValue = i == index;
            }
            _updating = false;
            OnToggleValueUpdated?.Invoke(index);
        }

        /// <summary>
        /// Moves the active toggle by the given number of places, stopping at either end.
        /// </summary>
        public void SetToggleByDirection(int direction)
        {
            int index = Mathf.Clamp(_activeIndex + direction, 0, _toggles.Count - 1);
            if (index != _activeIndex)
            {
                SetActiveToggle(index);
            }
        }

        private void HandleToggleChanged(int index)
        {
            if (_updating)
            {
                return;
            }
            if (_toggles[index].ToggleValue)
            {
                SetActiveToggle(index);
            }
            else if (index == _activeIndex)
            {
                _updating = true;
                _toggles[index].ToggleValue = true;
                _updating = false;
            }
        }
    }
}
