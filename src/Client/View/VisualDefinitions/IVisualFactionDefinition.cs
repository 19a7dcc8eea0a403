using SongsOfConquest.Client.View.Effects;
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    /// <summary>
    /// The look of a faction: the frames drawn around its commanders' portraits, by commander level,
    /// the colours its army creator buttons are tinted with and its banner.
    /// </summary>
    public interface IVisualFactionDefinition
    {
        WielderFrames WielderFrames { get; }
        ColorCollection ComplementaryColors { get; }
        Sprite BannerSprite { get; }
    }

    /// <summary>
    /// A faction's look as its content sets it.
    /// </summary>
    public class VisualFactionDefinition : IVisualFactionDefinition
    {
        public WielderFrames WielderFrames { get; set; } = new WielderFrames();
        public ColorCollection ComplementaryColors { get; set; } = new ColorCollection();
        public Sprite BannerSprite { get; set; }
    }

    public class WielderFrames
    {
        [SerializeField] private Sprite[] _framesByLevel = new Sprite[0];

        /// <summary>
        /// Levels past the last frame use the last one.
        /// </summary>
        public Sprite GetCommanderFrame(int level)
        {
            if (_framesByLevel.Length == 0)
            {
                return null;
            }
            return _framesByLevel[Mathf.Clamp(level, 0, _framesByLevel.Length - 1)];
        }
    }
}
