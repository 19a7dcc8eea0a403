using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A user interface element showing a texture through an engine RawImage.
    public class UIRawImage : UITransform
    {
        [SerializeField] private RawImage _rawImage;

        public Texture Texture
        {
            get => _rawImage.texture;
            set => _rawImage.texture = value;
        }
    }
}
