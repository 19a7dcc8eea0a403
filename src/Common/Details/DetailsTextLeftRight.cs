/*
 * Exposes a left and a right serialized text mesh through IUITextMesh so one row can show two
 * independently set texts.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextLeftRight : UITransform, IDetailsTextLeftRight {
        [SerializeField] private UITextMesh _leftTextMesh;

        [SerializeField] private UITextMesh _rightTextMesh;

        public IUITextMesh LeftTextMesh => _leftTextMesh;

        public IUITextMesh RightTextMesh => _rightTextMesh;
    }
}
