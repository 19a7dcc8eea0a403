/*
 * Keeps a list of notification entries for each team id, created the first time that team is
 * touched; registering appends, so each list stays in arrival order.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Client.Adventure.UI
{
    // The notifications of each team, in the order they came.
    public class NotificationHUDRegistry : INotificationHUDRegistry
    {
        private readonly Dictionary<int, List<NotificationHUDEntryInformation>> _entries = new Dictionary<int, List<NotificationHUDEntryInformation>>();

        public void Register(int teamId, NotificationHUDEntryInformation entryInformation)
        {
            GetEntries(teamId).Add(entryInformation);
        }

        public void Remove(int teamId, NotificationHUDEntryInformation entryInformation)
        {
            // Removes the first equal entry; nothing happens when it is absent.
            GetEntries(teamId).Remove(entryInformation);
        }

        /// <summary>
        /// Returns the registry's own list, so changes made by the caller change the registry; an
        /// unknown team gets a new empty list stored under its id.
        /// </summary>
        public List<NotificationHUDEntryInformation> GetEntries(int teamId)
        {
            if (!_entries.TryGetValue(teamId, out List<NotificationHUDEntryInformation> entries))
            {
                entries = new List<NotificationHUDEntryInformation>();
                _entries.Add(teamId, entries);
            }

            return entries;
        }

        /// <summary>
        /// Checks without creating a list, so an unknown team reports false.
        /// </summary>
        public bool HasEntries(int teamId)
        {
            return _entries.TryGetValue(teamId, out List<NotificationHUDEntryInformation> entries) && entries.Count > 0;
        }
    }
}
