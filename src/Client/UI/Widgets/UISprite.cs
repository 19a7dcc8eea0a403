using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A tintable sprite shown through an engine Image.
    public class UISprite : MonoBehaviour, IUISprite
    {
        [SerializeField] private Image _image;

        public Color SpriteColor
        {
            get => _image.color;
            set => _image.color = value;
        }
    }
}
