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

        // Wherever the pointer is, it is over the UI while an active object covers the screen (its rect stretched over its parent's,
        // and so on up to the root canvas) with a graphic that takes the pointer (a raycast target), as a menu's blocker does.
        public bool IsPointerOverGameObject()
        {
            return System.Linq.Enumerable.Any(SceneManagement.SceneManager.AllRootObjects(), root => root.activeSelf && Covered(root.transform));
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return IsPointerOverGameObject();
        }

        private static bool Covered(Transform parent)
        {
            foreach (Transform child in parent)
            {
                if (child.gameObject.activeSelf && child is RectTransform rect && rect.anchorMin == Vector2.zero && rect.anchorMax == Vector2.one
                    && (System.Linq.Enumerable.Any(child.GetComponents<UI.Graphic>(), graphic => graphic.raycastTarget && graphic.isActiveAndEnabled) || Covered(child)))
                {
                    return true;
                }
            }

            return false;
        }

        // The UI object the pointer has entered last (the player's host sets it), null while the pointer is off the UI.
        internal static GameObject PointedAt;

        // Nothing is rendered: a UI raycast hits the object the pointer is on and the objects it stands in, nearest first.

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            for (Transform hit = PointedAt != null && PointedAt.activeInHierarchy ? PointedAt.transform : null; hit != null; hit = hit.parent)
            {
                raycastResults.Add(new RaycastResult { gameObject = hit.gameObject, screenPosition = eventData.position });
            }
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
