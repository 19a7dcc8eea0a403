/*
 * Exposes four serialized text meshes in a two-by-two arrangement of left and right columns, each
 * with a top and a bottom slot, all through IUITextMesh. Callers set each of the four texts
 * independently, and nothing here keeps them in sync.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithVerticalDivider : UITransform, IDetailsTextWithVerticalDivider {
        #region inspector variables

        /// <summary>
        /// Each of the four fields is wired in the inspector; an unassigned one makes its matching
        /// property return null.
        /// </summary>
        [SerializeField] private UITextMesh _leftTopTextMesh;

        [SerializeField] private UITextMesh _leftBottomTextMesh;

        [SerializeField] private UITextMesh _rightTopTextMesh;

        [SerializeField] private UITextMesh _rightBottomTextMesh;

        #endregion

        public IUITextMesh LeftTopTextMesh => _leftTopTextMesh;
        public IUITextMesh LeftBottomTextMesh => _leftBottomTextMesh;
        public IUITextMesh RightTopTextMesh => _rightTopTextMesh;
        public IUITextMesh RightBottomTextMesh => _rightBottomTextMesh;
    }
}
