/*
 * Shows a player's name in an unassigned-player entry and moves the entry to the end of its
 * parent, so the most recently set entry is listed last.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyUnassignedPlayerEntry : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField]
        private UITextMesh _nameText;

        public void SetEntry(string entryName)
        {
            _nameText.Text = entryName;

            transform.SetAsLastSibling();
        }
    }
}
