using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A row of tab buttons, one of them current. Clicking an enabled tab makes it current and
    /// raises OnSwitchedTab with its index; disabled tabs are hidden. On enable the group opens
    /// DefaultTab, or the first enabled tab after it.
    /// </summary>
    public class UITabGroup : MonoBehaviour
    {
        [SerializeField] protected List<UIButton> _tabs = new List<UIButton>();
        [SerializeField] private int _defaultTab;

        private readonly List<Action> _tabHandlers = new List<Action>();

        public Action<int> OnSwitchedTab { get; set; }

        public int DefaultTab
        {
            get => _defaultTab;
            set => _defaultTab = value;
        }

        public int CurrentTab { get; private set; } = -1;

        public int Count => _tabs.Count;

        protected virtual void Awake()
        {
            foreach (var tab in _tabs)
            {
                HookTab(tab);
            }
        }

        private void OnEnable()
        {
            for (int i = 0; i < _tabs.Count; i++)
            {
                int index = (_defaultTab + i) % _tabs.Count;
                if (_tabs[index].Active)
                {
                    SetActiveTab(index);
                    return;
                }
            }
        }

        public void ShowAllTabs()
        {
            foreach (var tab in _tabs)
            {
                tab.Active = true;
            }
        }

        public void DisableTab(int index)
        {
            _tabs[index].Active = false;
        }

        /// <summary>
        /// Makes the tab current and raises OnSwitchedTab when that changes the current tab.
        /// </summary>
        public void SetActiveTab(int index)
        {
            if (index != CurrentTab && index >= 0 && index < _tabs.Count)
            {
                Select(index);
                OnSwitchedTab?.Invoke(index);
            }
        }

        // Makes the tab current without raising OnSwitchedTab; -1 leaves no tab current.
        protected void Select(int index)
        {
            CurrentTab = index;
            for (int i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].Interactable = i != index;
            }
        }

        protected void HookTab(UIButton tab)
        {
            int index = _tabHandlers.Count;
            Action handler = () => SetActiveTab(index);
            _tabHandlers.Add(handler);
            tab.OnClicked += handler;
        }

        protected void UnhookTabs()
        {
            for (int i = 0; i < _tabHandlers.Count; i++)
            {
                _tabs[i].OnClicked -= _tabHandlers[i];
            }
            _tabHandlers.Clear();
        }
    }
}
