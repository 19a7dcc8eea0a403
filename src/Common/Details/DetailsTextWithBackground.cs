/*
 * Combines left and right text meshes, exposed as IUITextMesh, with a background Image exposed as
 * its concrete type. Callers write the texts through the interface and style the background
 * directly.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithBackground : UITransform, IDetailsTextWithBackground {
        #region inspector variables

        [SerializeField] private UITextMesh _leftTextMesh;

        [SerializeField] private UITextMesh _rightTextMesh;

        /// <summary>
        /// The only member returned as a concrete Unity type, so changes to it bypass any
        /// IUITextMesh-style abstraction.
        /// </summary>
        [SerializeField] private Image _background;

        #endregion

        public IUITextMesh LeftTextMesh => _leftTextMesh;
        public IUITextMesh RightTextMesh => _rightTextMesh;
        public Image Background => _background;
    }
}
