// Stand-in for the dockable panels package: the game only imports its namespace, so it holds just the panels' canvas component.
using UnityEngine;

namespace DynamicPanels
{
    public class DynamicPanelsCanvas : MonoBehaviour
    {
    }
}
