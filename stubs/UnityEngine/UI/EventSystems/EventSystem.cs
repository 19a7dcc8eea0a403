// Stand-in for the engine's EventSystem: tracks the selected UI object and sends select/deselect events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Enabled event systems; the first one is the current one.
        private static readonly List<EventSystem> Systems = new List<EventSystem>();

        private GameObject _currentSelected;
        private BaseEventData _selectionEventData;

        public static EventSystem current
        {
            get
            {
                Systems.RemoveAll(system => system == null);
                return Systems.Count > 0 ? Systems[0] : null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                Systems.Remove(value);
                Systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selectionEventData == null)
            {
                _selectionEventData = new BaseEventData(this);
            }

            _selectionEventData.Reset();
            SetSelectedGameObject(selected, _selectionEventData);
        }

        // Deselects the old object and selects the new one; a nested call made by one of those
        // handlers is refused, as the engine does.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            alreadySelecting = true;
            try
            {
                if (selected == _currentSelected)
                {
                    return;
                }

                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
                _currentSelected = selected;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        // There is no pointer hardware here, so the pointer is never over the UI.
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        // Nothing is rendered, so a UI raycast hits nothing.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!Systems.Contains(this))
            {
                Systems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this || _currentSelected == null)
            {
                return;
            }

            var eventData = new BaseEventData(this);
            ExecuteEvents.Execute(_currentSelected, eventData, ExecuteEvents.updateSelectedHandler);
        }
    }
}
