/*
 * Wraps an engine Toggle with a label and an input icon, and forwards each change of the toggle's
 * value to OnToggleValueChanged without passing the new state, which listeners read from
 * ToggleValue.
 */
using SongsOfConquest.Client.InputManagement.Icons;
using System;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A labelled on/off switch wrapping an engine Toggle.
    public class UIToggle : UITransform, IUIToggle
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private UITextMesh _text;
        [SerializeField] private InputIcon _inputIcon;

        public Action OnToggleValueChanged { get; set; }

        public bool ToggleValue
        {
            get => _toggle.isOn;
            set => _toggle.isOn = value;
        }

        public bool Interactable
        {
            get => _toggle.interactable;
            set => _toggle.interactable = value;
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public Color TextColor
        {
            get => _text.color;
            set => _text.color = value;
        }

        private void Awake()
        {
            _toggle.onValueChanged.AddListener(HandleValueChanged);
        }

        private void OnDestroy()
        {
            _toggle.onValueChanged.RemoveListener(HandleValueChanged);
        }

        public Selectable GetSelectable()
        {
            return _toggle;
        }

        public void SetInputIcon(ActionReference? action)
        {
            // Only visibility depends on the argument: the icon shows whenever an action is given.
            _inputIcon.SetVisible(action.HasValue);
        }

        private void HandleValueChanged(bool value)
        {
            OnToggleValueChanged?.Invoke();
        }
    }
}
