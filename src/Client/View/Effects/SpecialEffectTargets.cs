using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// Something a special effect can be played on: a troop, a map object or a bare position.
    /// A zero WorldPosition means "use the nodes or the transform instead".
    /// </summary>
    public interface ISpecialEffectTarget
    {
        Vector3 WorldPosition { get; }
        ITransform WorldTransform { get; }
        ICharacterNodes CharacterNodes { get; }
        int TargetId { get; }
        int EffectTeamId { get; }
    }

    /// <summary>
    /// The attachment points of a character that effects are placed at.
    /// </summary>
    public interface ICharacterNodes
    {
        Transform FeetNode { get; }
        Transform FeetCenterNode { get; }
        Transform TorsoNode { get; }
        Transform NotificationTopRightNode { get; }
    }

    /// <summary>
    /// The attachment points of a character, set up on its prefab. An unset node falls back to the
    /// character's own transform.
    /// </summary>
    public class CharacterNodes : MonoBehaviour, ICharacterNodes
    {
        [SerializeField] private Transform _feetNode;
        [SerializeField] private Transform _feetCenterNode;
        [SerializeField] private Transform _torsoNode;
        [SerializeField] private Transform _notificationTopRightNode;

        public Transform FeetNode => _feetNode != null ? _feetNode : transform;
        public Transform FeetCenterNode => _feetCenterNode != null ? _feetCenterNode : FeetNode;
        public Transform TorsoNode => _torsoNode != null ? _torsoNode : transform;
        public Transform NotificationTopRightNode => _notificationTopRightNode != null ? _notificationTopRightNode : TorsoNode;
    }

    /// <summary>
    /// An effect target that is a scene object, not a troop: effects are placed at its transform.
    /// </summary>
    public class WorldTransformSpecialEffectTarget : ISpecialEffectTarget
    {
        public WorldTransformSpecialEffectTarget(ITransform worldTransform)
        {
            WorldTransform = worldTransform;
        }

        public Vector3 WorldPosition => WorldTransform != null ? WorldTransform.Position : Vector3.zero;
        public ITransform WorldTransform { get; }
        public ICharacterNodes CharacterNodes => WorldTransform?.GetComponent<ICharacterNodes>();
        public int TargetId => -1;
        public int EffectTeamId => -1;
    }

    /// <summary>
    /// An effect target that is only a point in the world, such as a battle tile.
    /// </summary>
    public class WorldPositionSpecialEffectTarget : ISpecialEffectTarget
    {
        public WorldPositionSpecialEffectTarget(Vector3 worldPosition)
        {
            WorldPosition = worldPosition;
        }

        public Vector3 WorldPosition { get; }
        public ITransform WorldTransform => null;
        public ICharacterNodes CharacterNodes => null;
        public int TargetId => -1;
        public int EffectTeamId => -1;
    }

    /// <summary>
    /// The colours an element is tinted with; a team's colours convert to one.
    /// </summary>
    [System.Serializable]
    public class ColorCollection
    {
        public Color Primary = Color.white;

        public static implicit operator ColorCollection(Common.Gamestate.TeamColors colors)
        {
            return colors == null ? null : new ColorCollection { Primary = colors.Primary };
        }
    }
}
