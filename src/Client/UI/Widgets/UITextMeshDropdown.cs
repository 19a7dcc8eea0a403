/*
 * Wraps a TMP_Dropdown with a label, an input icon and a parallel list of options that carry
 * tooltip data the engine option type cannot hold. SetDropdownOptions fills both lists in the same
 * order, so the dropdown's selected index also indexes _options. Each change of value refreshes
 * the tooltip from the selected option and then raises OnDropdownValueChanged.
 */
using SongsOfConquest.Client.InputManagement.Icons;
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A labelled choice list wrapping a text mesh dropdown.
    public class UITextMeshDropdown : UITransform, IUITextMeshDropdown
    {
        /// <summary>
        /// One entry: its text, an optional tooltip (title and description) and an optional
        /// image.
        /// </summary>
        public class Option
        {
            public readonly string Text;
            /// <summary>
            /// Used as the tooltip title. It defaults to an empty string while TooltipDescription
            /// defaults to null, and both count as absent.
            /// </summary>
            public readonly string Tooltip;
            public readonly Sprite Image;
            public readonly string TooltipDescription;

            public Option(string text, string tooltip = "", Sprite image = null, string tooltipDescription = null)
            {
                Text = text;
                Tooltip = tooltip;
                Image = image;
                TooltipDescription = tooltipDescription;
            }
        }

        [SerializeField] private TMP_Dropdown _dropdown;
        [SerializeField] private UITextMesh _text;
        [SerializeField] private InputIcon _inputIcon;

        /// <summary>
        /// Kept in the same order as the dropdown's own options so that the selected index reads
        /// the matching tooltip.
        /// </summary>
        private readonly List<Option> _options = new List<Option>();

        public Action OnDropdownValueChanged { get; set; }

        public int DropdownValue
        {
            get => _dropdown.value;
            set => _dropdown.value = value;
        }

        public bool Interactable
        {
            get => _dropdown.interactable;
            set => _dropdown.interactable = value;
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        private void Awake()
        {
            _dropdown.onValueChanged.AddListener(HandleValueChanged);
        }

        private void OnDestroy()
        {
            _dropdown.onValueChanged.RemoveListener(HandleValueChanged);
        }

        public Selectable GetSelectable()
        {
            return _dropdown;
        }

        public void SetDropdownOptions(List<Option> options)
        {
            _options.Clear();
            _options.AddRange(options);
            _dropdown.ClearOptions();
            // Only the text and image reach the engine dropdown; tooltips stay in _options.
            _dropdown.AddOptions(options.ConvertAll(x => new TMP_Dropdown.OptionData(x.Text, x.Image)));
            UpdateTooltip();
        }

        public void SetInputIcon(ActionReference? action)
        {
            // Only visibility depends on the argument: the icon shows whenever an action is given.
            _inputIcon.SetVisible(action.HasValue);
        }

        public void Show()
        {
            _dropdown.Show();
        }

        private void HandleValueChanged(int value)
        {
            // The tooltip is updated before listeners run, so they already see the new option's
            // tooltip.
            UpdateTooltip();
            OnDropdownValueChanged?.Invoke();
        }

        // The dropdown's tooltip follows the selected option when that option has one.
        private void UpdateTooltip()
        {
            int index = _dropdown.value;
            // When the selected option has neither title nor description, or the index is out of
            // range, the tooltip is left as it was.
            if (index >= 0 && index < _options.Count && (!string.IsNullOrEmpty(_options[index].Tooltip) || !string.IsNullOrEmpty(_options[index].TooltipDescription)))
            {
                SetTooltip(_options[index].Tooltip, _options[index].TooltipDescription);
            }
        }
    }
}
