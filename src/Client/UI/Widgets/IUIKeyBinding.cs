using System;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Client.UI
{
    public interface IUIKeyBinding : IUITransform, IDisposable
    {
        string Text { get; set; }

        void ClearButtons();

        /// <summary>
        /// Shows the default binding, which cannot be clicked.
        /// </summary>
        void AddDefaultBinding(string binding);

        /// <summary>
        /// Shows an overriding binding: clicking it rebinds, and a remove button next to it
        /// removes the override.
        /// </summary>
        void AddOverrideButton(ActionReference action, string binding, string removeText, Action onRebind, Action onRemove);

        void AddPlusButton(string text, bool interactable, Action onClick);
    }
}
