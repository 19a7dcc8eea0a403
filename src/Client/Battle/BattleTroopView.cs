using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    // A troop's figure on the battlefield: where it stands and which way it faces.
    public class BattleTroopView : MonoBehaviour
    {
        public Vector3 Facing { get; private set; } = Vector3.right;

        public void SetWorldPosition(Vector3 position, Vector3 facing)
        {
            transform.position = position;
            Facing = facing;
        }
    }

    // The pooled object that carries a troop view.
    public class BattleTroopViewMonoContainer : MonoBehaviour
    {
        [SerializeField] private BattleTroopView _troopView;

        public BattleTroopView TroopView => _troopView;

        public class Pool : MonoMemoryPool<BattleTroopViewMonoContainer>
        {
        }
    }
}
