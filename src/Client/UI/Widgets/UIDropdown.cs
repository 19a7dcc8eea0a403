/*
 * Wraps an engine Dropdown and a label Text: options are replaced as a whole from Option texts,
 * and any change of the selected index is passed on through OnDropdownValueChanged, hooked in
 * Awake and unhooked in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A labelled choice list wrapping an engine Dropdown.
    public class UIDropdown : UITransform, IUIDropdown
    {
        public class Option
        {
            public readonly string Text;

            public Option(string text)
            {
                Text = text;
            }
        }

        [SerializeField] private Dropdown _dropdown;
        [SerializeField] private Text _text;

        public Action OnDropdownValueChanged { get; set; }

        public int DropdownValue
        {
            get => _dropdown.value;
            // Setting a different index from code also goes through onValueChanged and so raises
            // the callback.
            set => _dropdown.value = value;
        }

        public string Text
        {
            get => _text.text;
            set => _text.text = value;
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
            _dropdown.ClearOptions();
            // Options keep the list order, so an option's index in the list is its DropdownValue.
            _dropdown.AddOptions(options.ConvertAll(x => new Dropdown.OptionData(x.Text)));
        }

        private void HandleValueChanged(int value)
        {
            // The new index is dropped; listeners read DropdownValue.
            OnDropdownValueChanged?.Invoke();
        }
    }
}
