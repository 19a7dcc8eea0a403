/*
 * Holds a header and description text pair. Set writes both strings exactly as given, so callers
 * pass already localized text, and an empty string leaves that line blank.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public class ArtifactCodexContentInfoSection : MonoBehaviour
    {
        [SerializeField]
        private UITextMesh _header;
        [SerializeField]
        private UITextMesh _description;

        public void Set(string localizedHeader, string localizedDescription)
        {
            _header.Text = localizedHeader;
            _description.Text = localizedDescription;
        }
    }
}
