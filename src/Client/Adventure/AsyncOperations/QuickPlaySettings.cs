using System;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Client.Adventure.AsyncOperations
{
    // Who controls a quick play seat: a human, or the computer at a difficulty.
    public enum QuickPlayAiMode
    {
        Human,
        Passive,
        Simple,
        Fair,
        Risky,
        Challenging,
        Worthy
    }

    public static class QuickPlayAiModeExtensions
    {
        public static bool AiIsEnabled(this QuickPlayAiMode mode)
        {
            return mode != QuickPlayAiMode.Human;
        }

        public static AiDifficulty GetDifficulty(this QuickPlayAiMode mode)
        {
            return Enum.TryParse(mode.ToString(), out AiDifficulty difficulty) ? difficulty : default;
        }
    }

    // One seat of a quick play game.
    [Serializable]
    public class QuickPlayPlayerSettings
    {
        public int TeamId;
        public int Color;
        public string Name;
        public QuickPlayAiMode AiMode;
        public CommanderReference StartingWielder;
        public int PartnershipIndex = -1;
        public int FactionIndex;
    }

    // The seats of a quick play game, in colour-slot order.
    [Serializable]
    public class QuickPlaySettings
    {
        public QuickPlayPlayerSettings[] Players = Array.Empty<QuickPlayPlayerSettings>();

        // A map's seats: this player holds the first, the computer plays the others fairly; each team in its own colour and partnership, with Arleon and a random first commander.
        public static QuickPlaySettings ForSeats(int seats)
        {
            var players = new QuickPlayPlayerSettings[seats];
            for (int i = 0; i < seats; i++)
            {
                players[i] = new QuickPlayPlayerSettings
                {
                    TeamId = i,
                    Color = i,
                    Name = "Team " + (i + 1),
                    AiMode = i == 0 ? QuickPlayAiMode.Human : QuickPlayAiMode.Fair,
                    StartingWielder = CommanderReference.Random,
                    PartnershipIndex = i,
                    FactionIndex = (int)FactionTypes.Arleon,
                };
            }
            return new QuickPlaySettings { Players = players };
        }
    }
}
