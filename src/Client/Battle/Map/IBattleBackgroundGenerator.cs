/*
 * Declares generating a battle background from its surroundings, with a progress value and a
 * completion callback.
 */
using SongsOfConquest.Common.Battle;
using System;

namespace SongsOfConquest.Client.Battle.Map
{
    public interface IBattleBackgroundGenerator
    {
        Action OnComplete { get; set; }
        float progress { get; }
        void Generate(BattleSurroundings surroundings);
    }
}
