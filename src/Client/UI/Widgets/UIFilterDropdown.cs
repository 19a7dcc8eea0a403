using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A list of filter toggles, any number of them on. Each change raises OnToggleChanged with
    /// the option's index (in the order the options were added) and its new value.
    /// </summary>
    public class UIFilterDropdown : MonoBehaviour
    {
        [SerializeField] private UIToggle _optionPrefab;
        [SerializeField] private UITransform _optionContainer;

        private readonly List<UIToggle> _options = new List<UIToggle>();

        public Action<int, bool> OnToggleChanged { get; set; }

        public void AddOption(string text, bool isOn, bool interactable, string tooltip)
        {
            var option = Instantiate(_optionPrefab, _optionContainer.MonoTransform);
            int index = _options.Count;
            _options.Add(option);
            option.Active = true;
            option.Text = text;
            option.ToggleValue = isOn;
            option.Interactable = interactable;
            option.SetTooltip(tooltip);
            option.OnToggleValueChanged = () => OnToggleChanged?.Invoke(index, option.ToggleValue);
        }

        public bool NoFiltersActive()
        {
            return _options.TrueForAll(x => !x.ToggleValue);
        }

        public void SetAll(bool value)
        {
            foreach (var option in _options)
            {
                option.ToggleValue = value;
            }
        }
    }
}
