using SongsOfConquest.Client.UI;
using UnityEngine;

// Lets an object stand in for another's tooltip: the tooltip shown for it is that of its target.
public class UITooltipProxy : MonoBehaviour
{
    public UITransform tooltip;
}
