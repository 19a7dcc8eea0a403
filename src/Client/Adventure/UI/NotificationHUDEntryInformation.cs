/*
 * Holds the data for one notification HUD entry as plain public fields. The defaults are no text,
 * position zero, round -1 and both flags false.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    using UnityEngine;

    public class NotificationHUDEntryInformation
    {
        #region Public fields
        public NotificationHUDEntryType Type;
        public string Text = null;
        public Vector2Int WorldPosition = Vector2Int.zero;
        public bool HasBeenShown = false;
        public int RoundNumber = -1;
        public bool ForceVisible = false;
        #endregion
    }
}
