using System;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public interface IUITextMesh : IUITransform
    {
        string Text { get; set; }

        FontType FontType { get; set; }

        FontColor FontColor { get; set; }

        HorizontalAlignment HorizontalAlignment { get; set; }

        VerticalAlignment VerticalAlignment { get; set; }

        Bounds TextBounds { get; }

        /// <summary>
        /// Raised with the link id when a &lt;link&gt; in the text is clicked.
        /// </summary>
        Action<string> OnLinkClicked { get; set; }

        void ForceMeshUpdate();
    }
}
