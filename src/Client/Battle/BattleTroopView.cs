/*
 * Keeps a troop's battlefield figure in step with its troop state. Setup places the view on its
 * troop's tile at once and swaps in the figure art. After that, Update polls the state every
 * frame: it plays the death clip once when the troop stops being alive, and walks the view toward
 * the troop's current tile at a fixed speed. While it walks, Facing follows the direction of
 * travel. The container class holds one view for the pool to reuse, which is why Setup resets
 * everything it owns.
 */
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    // A troop's figure on the battlefield: where it stands and which way it faces, and its unit's
    // figure art. It walks to its troop's tile and is Moving until it stands there; when the troop
    // dies, the art plays its death clip.
    public class BattleTroopView : MonoBehaviour, IBattleTroopView
    {
        /// <summary>
        /// World units per second. At 60 frames per second one frame covers about 8 × 0.0167 ≈ 0.13
        /// units.
        /// </summary>
        private const float MoveSpeed = 8f;

        private ICartographyConverter _converter;
        private GameObject _figure;
        /// <summary>
        /// Set once the death clip has started, so that it plays only once, not on every frame the
        /// troop stays dead.
        /// </summary>
        private bool _dead;

        public Vector3 Facing { get; private set; } = Vector3.right;
        public IBattleTroopState TroopState { get; private set; }
        public BattleTroopViewStateType LatestViewState { get; private set; }
        /// <summary>
        /// Falls back to the view's own object when it has no parent.
        /// </summary>
        public ITransform ContainerTransform => GetTransform(transform.parent != null ? transform.parent.gameObject : gameObject);
        public ITransform WorldTransform => GetTransform(gameObject);
        public Vector3 WorldPosition => transform.position;
        public ICharacterNodes CharacterNodes => GetComponent<ICharacterNodes>();
        /// <summary>
        /// -1 until Setup has given the view a troop state.
        /// </summary>
        public int TargetId => TroopState?.Id ?? -1;
        public int EffectTeamId => TroopState?.TeamId ?? -1;

        public void SetWorldPosition(Vector3 position, Vector3 facing)
        {
            transform.position = position;
            Facing = facing;
        }

        /// <summary>
        /// The view is moved straight to the tile here, so a reused view does not walk over from
        /// wherever its last troop stood. The old figure is destroyed before the new one is made,
        /// so figures never stack; with no prefab the view has no figure at all.
        /// </summary>
        public void Setup(IBattleTroopState troopState, ICartographyConverter converter, GameObject figurePrefab = null)
        {
            TroopState = troopState;
            _converter = converter;
            _dead = false;
            LatestViewState = BattleTroopViewStateType.Idle;
            transform.position = _converter.PointToWorld(troopState.Position.ToInt2()).ToVector3();
            if (_figure != null)
            {
                Destroy(_figure);
            }
            _figure = figurePrefab != null ? Instantiate(figurePrefab, transform) : null;
        }

        private void Update()
        {
            // TroopState and _converter are both set only in Setup, so this check also keeps
            // _converter from being used before it exists.
            if (TroopState == null)
            {
                return;
            }

            if (!_dead && !TroopState.GetIsAlive())
            {
                _dead = true;
                // Nothing plays when there is no figure or the figure has no ISpriteAnimator in
                // its children. The view keeps moving after death.
                _figure?.GetComponentInChildren<SongsOfConquest.Client.View.Animation.ISpriteAnimator>()?.Play("Death");
            }

            Vector3 delta = _converter.PointToWorld(TroopState.Position.ToInt2()).ToVector3() - transform.position;
            // Unity's Vector3 equality is approximate, so the rounding left over after the final
            // snap still counts as having arrived.
            if (delta == Vector3.zero)
            {
                LatestViewState = BattleTroopViewStateType.Idle;
                return;
            }

            LatestViewState = BattleTroopViewStateType.Moving;
            float step = MoveSpeed * Time.deltaTime;
            // If the remaining distance fits within one step, the view lands exactly on the
            // target. Otherwise it moves one step along the delta. For example, 0.5 units away
            // with a step of 0.13 leaves 0.37 to go. Facing keeps its last direction once the view
            // is idle.
            SetWorldPosition(delta.magnitude <= step ? transform.position + delta : transform.position + delta.normalized * step, delta.normalized);
        }

        private static ITransform GetTransform(GameObject target)
        {
            // Reading either transform property adds a UnityTransform component to the object the
            // first time, if there is none.
            return target.GetComponent<UnityTransform>() ?? target.AddComponent<UnityTransform>();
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
