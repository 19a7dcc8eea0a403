// Stand-in for TextMesh Pro's font asset: it carries the face metrics the text layout uses.
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        private static TMP_FontAsset _defaultFontAsset;

        // Metrics in font units of a plain sans face, used until a font says otherwise.
        [SerializeField] private FaceInfo _faceInfo = new FaceInfo
        {
            pointSize = 100f,
            lineHeight = 120f,
            ascentLine = 90f,
            descentLine = -30f
        };

        public FaceInfo faceInfo
        {
            get { return _faceInfo; }
            set { _faceInfo = value; }
        }

        // The font texts use when none is assigned.
        internal static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (_defaultFontAsset == null)
                {
                    _defaultFontAsset = CreateInstance<TMP_FontAsset>();
                    _defaultFontAsset.name = "Default Font Asset";
                }

                return _defaultFontAsset;
            }
        }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize { get; set; }
        public float lineHeight { get; set; }
        public float ascentLine { get; set; }
        public float descentLine { get; set; }
    }
}
