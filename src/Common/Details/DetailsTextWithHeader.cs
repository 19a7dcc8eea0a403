/*
 * Exposes a header text mesh and a details text mesh through IUITextMesh for callers to fill; the
 * component adds no behaviour.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithHeader : UITransform, IDetailsTextWithHeader {
        #region inspector variables

        [SerializeField] private UITextMesh _headerTextMesh;
        [SerializeField] private UITextMesh _detailsTextMesh;

        #endregion

        public IUITextMesh HeaderTextMesh => _headerTextMesh;
        public IUITextMesh DetailsTextMesh => _detailsTextMesh;
    }
}
