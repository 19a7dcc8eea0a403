/*
 * Exposes one text mesh as IUITextMesh and its background Image as a concrete Image, so callers
 * can set the text and also change the background's sprite, colour or enabled state.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsSingleTextWithBackground : UITransform, IDetailsSingleTextWithBackground {
        #region inspector variables

        [SerializeField] private UITextMesh _textMesh;
        [SerializeField] private Image _background;

        #endregion

        public IUITextMesh TextMesh => _textMesh;
        public Image Background => _background;
    }
}
