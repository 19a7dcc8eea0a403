/*
 * Forwards Unity pointer-up events on this object to whatever handler is assigned to
 * OnPointerUpEvent, if any.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.View.Utilities {
	public class OnPointerUpEventReporter : MonoBehaviour, IPointerUpHandler {
		public Action<PointerEventData> OnPointerUpEvent;

		public void OnPointerUp(PointerEventData eventData) {
			OnPointerUpEvent?.Invoke(eventData);
		}
	}
}
