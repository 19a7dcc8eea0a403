/*
 * Lets an options row be reached either directly or through a wrapper selectable. When a wrapper
 * is set, navigation lands on the wrapper. Submit then moves selection into the content and
 * registers this object with the input manager at the configured level. A Cancel on the content,
 * caught by a UISelectionProxy added to it, unregisters the object and returns selection to the
 * wrapper. Without a wrapper, the content is selected directly and Submit does nothing.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsSelectable : MonoBehaviour, IUISelectableHolder, ISubmitHandler
    {
        [FormerlySerializedAs("_target")]
        [SerializeField] private Selectable _content;

        [Tooltip("Use this to create a selection around the content.\nThe user will first select the wrapper then proceed to select the content after a Confirm press.")]
        [SerializeField] private Selectable _wrapperSelection;
        
        [SerializeField] private InputLevel _focusedInputLevel = InputLevel.AimDirectorFocused;
        
        private UISelectionProxy _proxy;

        private void OnEnable()
        {
            if (_wrapperSelection != null)
            {
                // The proxy is added only if missing, so it is reused across enable cycles; the
                // handler added here is removed in OnDisable.
                _proxy = _content.gameObject.AddComponentIfMissing<UISelectionProxy>();
                _proxy.OnCancel += HandleContentCancel;
            }
        }

        private void OnDisable()
        {
            // Unregisters in case the row is disabled while its content still has focus; the
            // null-conditional skips the call when no input manager is current.
            InputManagerStaticAccessUnsafe.Current?.Unregister(this);
            
            if (_proxy != null)
            {
                _proxy.OnCancel -= HandleContentCancel;
            }
        }

        public Selectable GetSelectable()
        {
            return _wrapperSelection != null ? _wrapperSelection : _content;
        }

        public Selectable Content => _content;

        public void OnSubmit(BaseEventData eventData)
        {
            if (_wrapperSelection == null)
            {
                return;
            }

            EventSystem.current.SetSelectedGameObject(_content.gameObject);
            // While the content has focus, input runs at _focusedInputLevel, AimDirectorFocused by
            // default.
            InputManagerStaticAccessUnsafe.Current.RegisterAsButtonPoller(this, _focusedInputLevel);
        }

        private void HandleContentCancel(UISelectionProxy proxy, BaseEventData eventdata)
        {
            if (_wrapperSelection == null)
            {
                return;
            }

            InputManagerStaticAccessUnsafe.Current.Unregister(this);
            EventSystem.current.SetSelectedGameObject(_wrapperSelection.gameObject);
        }
    }
}
