using UnityEngine;

namespace SongsOfConquest.Client.Menu.Utils
{
    public static class TransformSearchExtensions
    {
        /// <summary>
        /// The first descendant named name, searching depth first in sibling order; null when
        /// there is none. The transform itself is not a candidate.
        /// </summary>
        public static Transform FindChildWithName(this Transform root, string name)
        {
            foreach (Transform child in root)
            {
                if (child.name == name)
                {
                    return child;
                }
                Transform found = child.FindChildWithName(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
