// Stand-in for the engine's BoxCollider: holds its box size; there is no physics simulation.
namespace UnityEngine
{
    public sealed class BoxCollider : Component
    {
        [SerializeField] private Vector3 colliderSize = new Vector3(1f, 1f, 1f);

        public Vector3 size
        {
            get => colliderSize;
            set => colliderSize = value;
        }
    }
}
