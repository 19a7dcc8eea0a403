using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Client.Logging
{
    /// <summary>
    /// The game log's entries, in the order they were added; each one shows in the log output as
    /// it comes.
    /// </summary>
    public class GameLog : IGameLog
    {
        private readonly List<(GameLogType Type, string Text)> _entries = new List<(GameLogType Type, string Text)>();

        public Action<GameLogType, string, GameLogImportance> OnUpdated { get; set; }

        public IList<string> GetEntries(GameLogType type)
        {
            return _entries.Where(x => x.Type == type).Select(x => x.Text).ToList();
        }

        public void AddEntry(string logText, GameLogType type, GameLogImportance importance = GameLogImportance.Normal)
        {
            _entries.Add((type, logText));
            UnityEngine.Debug.Log("[Game log] " + logText);
            OnUpdated?.Invoke(type, logText, importance);
        }

        public void ClearEntries()
        {
            _entries.Clear();
        }
    }
}
