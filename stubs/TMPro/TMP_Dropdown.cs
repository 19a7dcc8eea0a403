// Stand-in for TextMesh Pro's dropdown: the engine dropdown's option list and chosen index, shown in a TMP caption; Show and Hide only open and close it.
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
