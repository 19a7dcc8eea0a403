// Stand-in for the game's root content types: faction and claim enums, the logger interface, effect ids, rich-text and collection helpers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest
{
    // The faction index of a team is the numeric value of its faction type.
    public enum FactionTypes
    {
        None = -1,
        Neutral = 0,
        Arleon = 1,
        Barya = 2,
        Loth = 3,
        Rana = 4,
        Human = 5,
        Undead = 6,
        Elf = 7,
        Orc = 8,
        Dreug = 9,
        RanaCrab = 10,
        DevilsFound = 11,
        RandomHuman = 12,
        Generation = 13,
        Spectator = 14,
        NotApplicable = 15,
    }

    public static class FactionTypesExtensions
    {
        public static FactionTypes GetFactionTypeFromIndex(this int factionIndex)
        {
            return (FactionTypes)factionIndex;
        }

        // True for the factions a team can actually be (not none, neutral, random or a placeholder).
        public static bool IsSpecificFaction(this FactionTypes faction)
        {
            switch (faction)
            {
                case FactionTypes.None:
                case FactionTypes.Neutral:
                case FactionTypes.RandomHuman:
                case FactionTypes.Generation:
                case FactionTypes.Spectator:
                case FactionTypes.NotApplicable:
                    return false;
                default:
                    return true;
            }
        }
    }

    // Team colours by colour index: eight player colours, then the neutral one.
    public enum TeamColor
    {
        Red,
        Blue,
        Green,
        Yellow,
        Purple,
        Orange,
        Teal,
        Pink,
        Neutral,
    }

    public static class TeamColorExtensions
    {
        public static int GetTeamColorIndex(this TeamColor color)
        {
            return (int)color;
        }
    }

    // A town won in a siege is occupied, converted or razed: one state each, whichever of its names the client's files use.
    public enum MapEntityClaimState
    {
        Unclaimed,
        Claimed,
        Controlled,
        ClaimTarget,
        Dormant,
        Occupy,
        Occupying = Occupy,
        Occupied = Occupy,
        Convert,
        Conversion = Convert,
        Converting = Convert,
        Converted = Convert,
        Raze,
        Razing = Raze,
        Razed = Raze,
        Dead,
    }

    public interface ILog
    {
        void Info(string message);
        void Warning(string message);
    }

    // Writes to the engine's log.
    public class DebugLog : ILog
    {
        public void Info(string message)
        {
            Debug.Log(message);
        }

        public void Warning(string message)
        {
            Debug.LogWarning(message);
        }
    }

    public enum BattleSpecialEffectType
    {
        None,
        SiegeAmbience,
        StructureHit,
        StructureDestroyed,
    }

    // Rich-text helpers: wrap a text in the tags the text renderer understands.
    public static class StringExtensions
    {
        public static string Color(this string text, Color color)
        {
            return text.Color(ToHex(color.r) + ToHex(color.g) + ToHex(color.b));
        }

        public static string Color(this string text, string hex)
        {
            return "<color=#" + hex.TrimStart('#') + ">" + text + "</color>";
        }

        private static string ToHex(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
        }

        public static string Bold(this string text)
        {
            return "<b>" + text + "</b>";
        }

        public static string Italic(this string text)
        {
            return "<i>" + text + "</i>";
        }

        public static string Highlight(this string text, bool highlight = true)
        {
            return highlight ? text.Color("F2D16B") : text;
        }

        public static string White(this string text)
        {
            return text.Color("FFFFFF");
        }

        public static string Red(this string text)
        {
            return text.Color("E03C31");
        }

        public static string SoftRed(this string text)
        {
            return text.Color("D97A6C");
        }

        public static string Sand(this string text)
        {
            return text.Color("D8C7A0");
        }

        public static string WarmStone(this string text)
        {
            return text.Color("C1AC82");
        }

        public static string Limestone(this string text)
        {
            return text.Color("E6DFC8");
        }

        public static string ColorPositive(this string text)
        {
            return text.Color("7FC46B");
        }

        public static string ColorNegative(this string text)
        {
            return text.Color("E05A4F");
        }

        public static string ColorOrange(this string text)
        {
            return text.Color("E8963A");
        }

        public static string StatsGreen(this string text)
        {
            return text.Color("5FB35A");
        }

        public static string ColorMovement(this string text)
        {
            return text.Color("8FC9E8");
        }

        public static string AppendExperienceSprite(this string text)
        {
            return text + " <sprite name=\"Experience\">";
        }
    }

    public static class CollectionExtensions
    {
        private static readonly System.Random Shared = new System.Random();

        // A random element, or the default when there is none.
        public static T Random<T>(this IEnumerable<T> items)
        {
            return Pick(items.ToList(), Shared);
        }

        // A random element picked with that seed: the same seed picks the same element.
        public static T Random<T>(this IEnumerable<T> items, int seed)
        {
            return Pick(items.ToList(), new System.Random(seed));
        }

        public static T Random<T>(this IEnumerable<T> items, uint seed)
        {
            return items.Random(unchecked((int)seed));
        }

        public static void Sort<T>(this T[] items, System.Comparison<T> comparison)
        {
            System.Array.Sort(items, comparison);
        }

        public static void ForEach<T>(this IEnumerable<T> items, System.Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        public static void Swap<T>(this IList<T> list, int first, int second)
        {
            (list[first], list[second]) = (list[second], list[first]);
        }

        // Shuffles the list in place with the engine's random numbers.
        public static void Shuffle<T>(this IList<T> list)
        {
            list.Shuffle(new System.Random(UnityEngine.Random.Range(0, int.MaxValue)));
        }

        // Shuffles the list in place with that generator (Fisher-Yates).
        public static void Shuffle<T>(this IList<T> list, System.Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        private static T Pick<T>(List<T> list, System.Random random)
        {
            return list.Count == 0 ? default : list[random.Next(list.Count)];
        }
    }

    // Object helpers: components added on demand and an object's path in its scene.
    public static class TransformExtensions
    {
        public static T AddComponentIfMissing<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static string GetScenePath(this GameObject gameObject)
        {
            var names = new List<string>();
            for (Transform current = gameObject.transform; current != null; current = current.parent)
            {
                names.Insert(0, current.name);
            }
            return string.Join("/", names);
        }
    }

    // Which kind of level a map file is.
    public enum LevelType
    {
        Normal,
        Campaign,
        Battle,
    }

    public static class LevelTypeExtensions
    {
        public static IEnumerable<LevelType> GetAllBattleLevelTypes()
        {
            yield return LevelType.Battle;
        }
    }

    public enum ResearchTypes
    {
    }

    public enum ArtifactTypes
    {
    }
}

namespace SongsOfConquest
{
    public interface IInternalLevelSerializer
    {
        bool Exists(LevelType levelType, string pathName);
        IEnumerable<string> GetAll(LevelType levelType, Fennelia.Utilities.ContentProfileType profile);
    }

    // The levels that the player saved locally; none are kept here.
    public interface ILocalLevelSerializer
    {
    }

    public class LocalLevelSerializer : ILocalLevelSerializer
    {
    }

    // The levels that ship with the game, by type and path name, and the kind of map each is; empty until the start or a caller adds some.
    public class InternalLevelSerializer : IInternalLevelSerializer
    {
        private readonly HashSet<(LevelType, string)> _levels = new HashSet<(LevelType, string)>();
        private readonly Dictionary<string, SongsOfConquest.Common.Map.MapType> _mapTypes = new Dictionary<string, SongsOfConquest.Common.Map.MapType>();

        public void Add(LevelType levelType, string pathName, SongsOfConquest.Common.Map.MapType mapType = SongsOfConquest.Common.Map.MapType.Adventure)
        {
            _levels.Add((levelType, pathName));
            _mapTypes[pathName] = mapType;
        }

        public SongsOfConquest.Common.Map.MapType GetMapType(string pathName)
        {
            return pathName != null && _mapTypes.TryGetValue(pathName, out var mapType) ? mapType : SongsOfConquest.Common.Map.MapType.Adventure;
        }

        public bool Exists(LevelType levelType, string pathName)
        {
            return _levels.Contains((levelType, pathName));
        }

        public IEnumerable<string> GetAll(LevelType levelType, Fennelia.Utilities.ContentProfileType profile)
        {
            return _levels.Where(x => x.Item1 == levelType).Select(x => x.Item2).OrderBy(x => x).ToList();
        }
    }
}
