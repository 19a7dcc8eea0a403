using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A user interface element showing a plain engine Text.
    public class UIText : UITransform, IUIText
    {
        [SerializeField] private Text _text;

        public string Text
        {
            get => _text.text;
            set => _text.text = value;
        }
    }
}
