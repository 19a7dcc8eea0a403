// Stand-in for TextMesh Pro's text utilities: hit tests against rendered text, which never hit since nothing is rendered.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        // Index of the link under the position, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
