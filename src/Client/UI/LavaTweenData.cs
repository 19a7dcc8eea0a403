using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    // One tween started by the tweener: what it moves, towards which value and for how long.
    public class LavaTweenData
    {
        public LavaTweenData(ITransform transform, Vector3 target, float duration)
        {
            Transform = transform;
            Target = target;
            Duration = duration;
        }

        public ITransform Transform { get; }
        public Vector3 Target { get; }
        public float Duration { get; }
    }
}
