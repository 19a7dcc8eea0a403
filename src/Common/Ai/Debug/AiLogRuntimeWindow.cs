/*
 * Shows the AI debug log as a list of text rows and rebuilds the whole list whenever the logger
 * reports a new message or the clear button empties the log. Rows are pooled. Refresh first
 * returns every active row to an inactive queue, then takes rows back out for each message,
 * instantiating the prefab only when the queue is empty. Initialize makes the subscriptions, and
 * Dispose removes them and deactivates all rows.
 */
using SongsOfConquest.Client.UI;
using System;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiLogRuntimeWindow : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UIButton ClearLogButton;
            public UITextMesh LogMessagePrefab;
            public UITransform EntryParent;
        }

        readonly Settings _settings;

        /// <summary>
        /// Rows currently showing a message.
        /// </summary>
        List<UITextMesh> _activeEntries = new List<UITextMesh>();
        /// <summary>
        /// Hidden rows waiting to be reused.
        /// </summary>
        Queue<UITextMesh> _inactiveEntries = new Queue<UITextMesh>();

        public AiLogRuntimeWindow(Settings settings)
        {
            _settings = settings;
        }

        public void Initialize()
        {
            AiDebugLogger.OnLogMessage += HandleNewLogMessage;

            _settings.ClearLogButton.OnClicked += HandleClearLog;

            Refresh();
        }

        public void Dispose()
        {
            AiDebugLogger.OnLogMessage -= HandleNewLogMessage;

            _settings.ClearLogButton.OnClicked -= HandleClearLog;

            DespawnAll();
        }

        void HandleNewLogMessage()
        {
            Refresh();
        }

        void HandleClearLog()
        {
            AiDebugLogger.ClearLog();

            Refresh();
        }

        void Refresh()
        {
            // Every refresh starts from an empty list, so clearing the log and adding a message go
            // through the same rebuild.
            DespawnAll();

            for (int i = 0; i < AiDebugLogger.LogMessages.Count; i++)
            {
                AiDebugLogger.LogMessage message = AiDebugLogger.LogMessages[i];
                UITextMesh entry = Spawn();
                // Each row moves to the top, so the message at the highest index of LogMessages
                // ends up first in the list.
                entry.MakeFirstSibling();
                // Prefixes each message with its timestamp in the local long-time format.
                entry.Text = "[" + message.Timestamp.ToLongTimeString() + "] " + message.Message;
            }
        }

        UITextMesh Spawn()
        {
            UITextMesh entry = null;
            if (_inactiveEntries.Count > 0)
            {
                entry = _inactiveEntries.Dequeue();
            }
            else
            {
                // The pool is empty, so a new row is created under the entry parent.
                entry = UnityEngine.Object.Instantiate(_settings.LogMessagePrefab, _settings.EntryParent.MonoTransform);
            }
            entry.gameObject.SetActive(true);
            _activeEntries.Add(entry);
            return entry;
        }

        void Despawn(UITextMesh entry)
        {
            entry.gameObject.SetActive(false);
            // Moving hidden rows to the end keeps them below the visible rows, which
            // MakeFirstSibling stacks at the top.
            entry.transform.SetAsLastSibling();
            _inactiveEntries.Enqueue(entry);
            _activeEntries.Remove(entry);
        }

        void DespawnAll()
        {
            // Iterates backward because Despawn removes each row from _activeEntries. The Clear
            // afterwards then finds the list already empty.
            for (int i = _activeEntries.Count - 1; i >= 0; i--)
            {
                Despawn(_activeEntries[i]);
            }
            _activeEntries.Clear();
        }
    }
}
