/*
 * Builds one row of the key binding list: a label and buttons copied from a prefab into a
 * container, tracked so ClearButtons can dispose and destroy them together. Default bindings
 * appear as inert buttons, an override adds a rebind button and a remove button, and a plus button
 * may be added with its own state.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    // A row naming an input action, followed by buttons for its bindings.
    public class UIKeyBinding : UITransform, IUIKeyBinding
    {
        [SerializeField] private UITextMesh _text;
        [SerializeField] private UIButton _buttonPrefab;
        [SerializeField] private UITransform _buttonContainer;

        private readonly List<UIButton> _buttons = new List<UIButton>();

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public void ClearButtons()
        {
            foreach (var button in _buttons)
            {
                button.Dispose();
                // Dispose unhooks each copy's onClick listener before the object is destroyed.
                Destroy(button.gameObject);
            }
            _buttons.Clear();
        }

        public void AddDefaultBinding(string binding)
        {
            // Not interactable and without a click callback, so it only shows the binding.
            AddButton(binding, false, null);
        }

        public void AddOverrideButton(ActionReference action, string binding, string removeText, Action onRebind, Action onRemove)
        {
            // Rebind button first, then remove button, both interactable.
            AddButton(binding, true, onRebind);
            AddButton(removeText, true, onRemove);
        }

        public void AddPlusButton(string text, bool interactable, Action onClick)
        {
            AddButton(text, interactable, onClick);
        }

        public void Dispose()
        {
            ClearButtons();
        }

        private void AddButton(string text, bool interactable, Action onClick)
        {
            var button = Instantiate(_buttonPrefab, _buttonContainer.MonoTransform);
            button.Active = true;
            button.Text = text;
            button.Interactable = interactable;
            button.OnClicked = onClick;
            _buttons.Add(button);
        }
    }
}
