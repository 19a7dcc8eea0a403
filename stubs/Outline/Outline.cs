// Stand-in for the outline effect package: the game only imports its namespace, so it holds just the component that marks an object as outlined.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
    }
}
