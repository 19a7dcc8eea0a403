/*
 * Turns select, deselect, submit and cancel events on its object into C# events carrying the proxy
 * and the event data, so other components can subscribe without implementing the handlers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.UI
{
    // Reports the selection events of the object it sits on, so others can listen to them.
    public class UISelectionProxy : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler, ICancelHandler
    {
        public event Action<UISelectionProxy, BaseEventData> OnSelect;
        public event Action<UISelectionProxy, BaseEventData> OnDeselect;
        public event Action<UISelectionProxy, BaseEventData> OnSubmit;
        public event Action<UISelectionProxy, BaseEventData> OnCancel;

        public void ClearCallbacks()
        {
            // Drops every subscriber of all four events at once.
            OnSelect = null;
            OnDeselect = null;
            OnSubmit = null;
            OnCancel = null;
        }

        /// <summary>
        /// Implemented explicitly because the events already use the handler method names.
        /// </summary>
        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            OnSelect?.Invoke(this, eventData);
        }

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            OnDeselect?.Invoke(this, eventData);
        }

        void ISubmitHandler.OnSubmit(BaseEventData eventData)
        {
            OnSubmit?.Invoke(this, eventData);
        }

        void ICancelHandler.OnCancel(BaseEventData eventData)
        {
            OnCancel?.Invoke(this, eventData);
        }
    }
}
