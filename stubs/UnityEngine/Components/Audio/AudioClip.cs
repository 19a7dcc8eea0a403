// Stand-in for the engine's AudioClip: a named sound asset of a given length; nothing is played.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}
