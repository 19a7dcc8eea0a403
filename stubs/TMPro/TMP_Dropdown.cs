// Stand-in for TextMesh Pro's dropdown: the engine dropdown's option list, chosen index and clickable item list, shown in TMP texts.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override void SetLabel(TMP_Text label, string value)
        {
            label.text = value;
        }
    }
}
