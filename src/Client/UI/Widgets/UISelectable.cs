/*
 * An engine Selectable that reports selection changes through onSelect and submits through
 * onSubmit, keeping the base selection handling.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A selectable area that reports being selected (true) or deselected (false) and submitted.
    public class UISelectable : Selectable, ISubmitHandler
    {
        public Action<bool> onSelect;
        public Action onSubmit;

        public override void OnSelect(BaseEventData eventData)
        {
            // The base call runs first so the Selectable's own transition happens before the
            // callback.
            base.OnSelect(eventData);
            onSelect?.Invoke(true);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            onSelect?.Invoke(false);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submits are reported only while interactable; selection changes always are.
            if (IsInteractable())
            {
                onSubmit?.Invoke();
            }
        }
    }
}
