/*
 * A labelled dropdown option whose value is the selected index, readable as an int or as a string
 * so OptionsView can sync it over the network. Setup may be called again: it clears listeners
 * first so handlers don't pile up. OnChanged fires when the dropdown reports a change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SongsOfConquest.Client.View.Menu
{
    public class OptionsDropdownView : MonoBehaviour, IOptionsComponent, IOptionsComponent<int>
    {
        public Action OnChanged { get; set; }
        [SerializeField] private Text _labelText;
        [SerializeField] private Dropdown _dropdown;

        /// <summary>
        /// Listeners are removed before SetValue and added after it, so assigning the initial value
        /// never reaches HandleDropdownChanged or OnChanged. A disabled dropdown still takes values
        /// through StringValue.
        /// </summary>
        public void Setup(int value, string label, List<string> options, bool enabled)
        {
            RemoveListeners();
            _labelText.text = label;

            _dropdown.ClearOptions();
            _dropdown.AddOptions(options);
            SetValue(value);
            _dropdown.enabled = enabled;

            _dropdown.onValueChanged.AddListener(HandleDropdownChanged);
        }

        public int Value
        {
            get { return _dropdown.value; }
        }

        public string StringValue
        {
            get
            {
                return Value.ToString();
            }
            set
            {
                // Expects an integer index string such as "2"; int.Parse throws FormatException
                // for anything else.
                SetValue(int.Parse(value));
            }
        }


        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void RemoveListeners()
        {
            _dropdown.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// Notifies listeners first, then writes the reported index back into the dropdown.
        /// </summary>
        private void HandleDropdownChanged(int value)
        {
            if(OnChanged != null)
            {
                OnChanged.Invoke();
            }

            SetValue(value);
        }

        public void SetValue( int value)
        {
            _dropdown.value = value;
        }
    }

}
