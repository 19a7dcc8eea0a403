/*
 * Holds one map figure's tile and moves its transform to the world point of that tile, using the
 * converter passed to Setup, so Setup must run before any walk. Walk runs a coroutine that visits
 * the path's nodes in order, one every StepDuration seconds, and updates TilePosition at each
 * step. IsWalking stays true from the call until the last node is reached.
 */
using System.Collections;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // How a neutral army's figures stand on the map.
    public interface INeutralArmySettings
    {
    }

    // The figure of a commander or neutral army on the map.
    public class CommanderViewMonoContainer : MonoBehaviour, ICommanderViewLookup
    {
        /// <summary>
        /// Seconds waited before each node is entered, so a path of 5 nodes takes 5 × 0.2 = 1.0 s.
        /// </summary>
        private const float StepDuration = 0.2f;

        private ICartographyConverter _converter;

        public Vector2Int TilePosition { get; private set; }
        public bool IsWalking { get; private set; }
        /// <summary>
        /// Stays -1 until Setup copies the commander's id.
        /// </summary>
        public int TargetId { get; private set; } = -1;
        public int EffectTeamId { get; private set; } = -1;
        public Vector3 WorldPosition => transform.position;
        /// <summary>
        /// Returns the attached UnityTransform, adding one on first access when none is found.
        /// </summary>
        public ITransform WorldTransform => GetComponent<UnityTransform>() ?? gameObject.AddComponent<UnityTransform>();
        public ICharacterNodes CharacterNodes => GetComponentInChildren<ICharacterNodes>();

        public void Setup(ICommanderState commander, ICartographyConverter converter)
        {
            TargetId = commander.Id;
            EffectTeamId = commander.TeamId;
            _converter = converter;
            StandAt(commander.Position);
        }

        // Walks the figure along a path, one tile a step.
        public void Walk(PathNode[] path)
        {
            // Stops any walk still running, so two walks never take turns moving the figure.
            StopAllCoroutines();
            IsWalking = true;
            StartCoroutine(WalkAlong(path));
        }

        private IEnumerator WalkAlong(PathNode[] path)
        {
            foreach (PathNode node in path)
            {
                // The wait comes before each move, so the first node is reached 0.2 s after Walk.
                // An empty path never yields, so IsWalking is back to false before Walk returns.
                yield return new WaitForSeconds(StepDuration);
                StandAt(node.point.ToVector2Int());
            }
            IsWalking = false;
        }

        private void StandAt(Vector2Int tile)
        {
            TilePosition = tile;
            transform.position = _converter.PointToWorld(tile.ToInt2());
        }

        public class Pool : MonoMemoryPool<CommanderViewMonoContainer>
        {
            public static void ApplyNeutralArmySettings(GameObject figure, int slot, INeutralArmySettings settings)
            {
            }
        }
    }
}
