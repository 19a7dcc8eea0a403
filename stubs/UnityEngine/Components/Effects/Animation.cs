// Stand-in for the engine's legacy Animation component: there are no animation clips, so playing starts nothing.
namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        // Returns false as the engine does when no clip is assigned.
        public bool Play()
        {
            return false;
        }
    }
}
