/*
 * Declares art states as bit flags, and a named node that activates the art for a state,
 * optionally animated.
 */
using System;

namespace SongsOfConquest.Client.MapEntities
{
    [Flags]
    public enum ReplacementArtState
    {
        /// <summary>
        /// Members start at 1, so none is 0. For example, Pillaged | Occupied is 2 + 8 = 10.
        /// </summary>
        Normal = (1 << 0),
        Pillaged = (1 << 1),
        Razed = (1 << 2),
        Occupied = (1 << 3),
        Converted = (1 << 4),
        Preview = (1 << 5)
    }

    public interface IReplacementArtNode
    {
        string name { get; }

        void SetActive(ReplacementArtState state, bool animate);
    }
}
