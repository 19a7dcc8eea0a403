/*
 * Exposes a single serialized text mesh through the IUITextMesh interface so callers can set the
 * header text without touching the concrete UITextMesh.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsHeader : UITransform, IDetailsHeader {
        #region inspector variables

        [SerializeField] private UITextMesh _headerTextMesh;

        #endregion

        public IUITextMesh HeaderTextMesh => _headerTextMesh;
    }
}
