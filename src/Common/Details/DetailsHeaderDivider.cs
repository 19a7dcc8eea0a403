/*
 * Exposes a main text mesh and a sub header text mesh through IUITextMesh, plus the background
 * colour of a UIImage.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsHeaderDivider : UITransform, IDetailsHeaderDivider {
        [SerializeField] private UITextMesh _textMesh;
        [SerializeField] private UITextMesh _subHeader;
        [SerializeField] private UIImage _backgroundImage;

        public IUITextMesh TextMesh => _textMesh;

        /// <summary>
        /// Passes straight through to the UIImage's SpriteColor with no copy kept here, so reads
        /// reflect any change made elsewhere.
        /// </summary>
        public Color BackgroundColor {
            get => _backgroundImage.SpriteColor;
            set => _backgroundImage.SpriteColor = value;
        }

        public IUITextMesh SubHeader => _subHeader;
    }
}
