// Stand-in for the engine's legacy Text: holds the string it would show.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = string.Empty;

        public virtual string text
        {
            get { return _text ?? string.Empty; }
            set { _text = value ?? string.Empty; }
        }
    }
}
