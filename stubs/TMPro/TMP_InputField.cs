// Stand-in for TextMesh Pro's input field: the engine input field's validated text, focus and events, shown in a TMP text.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : InputFieldBase<TMP_Text>
    {
        protected override void SetLabel(TMP_Text label, string value)
        {
            label.text = value;
        }
    }
}
