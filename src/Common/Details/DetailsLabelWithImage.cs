/*
 * Pairs a serialized Image with a text mesh and exposes both, the text as IUITextMesh, for callers
 * to fill; there is no logic here.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsLabelWithImage : UITransform, IDetailsLabelWithImage {
        [SerializeField] private Image _icon;
        [SerializeField] private UITextMesh _textMesh;

        public Image Icon => _icon;

        public IUITextMesh TextMesh => _textMesh;
    }
}
