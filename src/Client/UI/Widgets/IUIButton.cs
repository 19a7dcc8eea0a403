using System;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public interface IUIButton : IUITransform, IUISelectableHolder, IDisposable
    {
        Action OnClicked { get; set; }

        Action<IUIButton> OnClickedSelf { get; set; }

        /// <summary>
        /// Raised with this button when a drag starts on it.
        /// </summary>
        Action<IUITransform> OnDragged { get; set; }

        /// <summary>
        /// Raised with this button when something is dropped on it.
        /// </summary>
        Action<IUITransform> OnDropped { get; set; }

        bool DraggingEnabled { get; set; }

        bool Interactable { get; set; }

        string Text { get; set; }

        Sprite Sprite { get; set; }
    }
}
