/*
 * Declares a game log whose entries are added and fetched by type. It has an update callback that
 * receives the type, the text and the importance.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Client.Logging
{
    public interface IGameLog
    {
        Action<GameLogType, string, GameLogImportance> OnUpdated { get; set; }

        IList<string> GetEntries(GameLogType type);

        void AddEntry(string logText, GameLogType type, GameLogImportance importance = GameLogImportance.Normal);

        void ClearEntries();
    }
}
