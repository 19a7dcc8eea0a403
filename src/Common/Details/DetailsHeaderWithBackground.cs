/*
 * Exposes a left and a right serialized text mesh through IUITextMesh so callers can fill both
 * sides of a header row independently.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsHeaderWithBackground : UITransform, IDetailsHeaderWithBackground {
        [SerializeField] private UITextMesh _leftTextMesh;

        [SerializeField] private UITextMesh _rightTextMesh;

        public IUITextMesh LeftHeaderTextMesh => _leftTextMesh;
        public IUITextMesh RightHeaderTextMesh => _rightTextMesh;
    }
}
