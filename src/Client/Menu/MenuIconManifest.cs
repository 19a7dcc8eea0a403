/*
 * Maps resource, input and essence enum values to sprites set up in the inspector, and hands each
 * one back inside an already-completed Async so callers of the factory interface can treat it like
 * a load that might be deferred. Each lookup scans the matching array for the first entry whose
 * type equals the requested key. It then returns one sprite field of that entry. The arrays are
 * only read here, so lookups share no mutable state and may be called in any order. The troop icon
 * is a single field returned directly.
 */
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Sprite lookup asset; every getter finishes at once, and a missing entry logs a warning and
    /// yields a null sprite rather than throwing.
    /// </summary>
    [CreateAssetMenu(fileName = "MenuIconManifest", menuName = "Commanders/MenuIconManifest")]
    public class MenuIconManifest : ScriptableObject, IMenuIconFactory
    {
        /// <summary>
        /// Public, so besides the inspector any code holding the asset can replace it; GetTroopIcon
        /// returns whatever is there at call time.
        /// </summary>
        [Header("Misc")]
        public Sprite _troopIcon;

        /// <summary>
        /// An empty array sends every resource lookup down the warning path.
        /// </summary>
        [SerializeField] private ResourceEntry[] _resourceIcons;

        [SerializeField] private InputEntry[] _inputIcons;

        [SerializeField] private EssenceEntry[] _essenceIcons;

        [System.Serializable]
        private class ResourceEntry
        {
            /// <summary>
            /// Key compared by enum equality in GetResourceIcon; nothing enforces one entry per
            /// type.
            /// </summary>
            public ResourceType type;
            public Sprite sprite;
            /// <summary>
            /// Read only when largeIcon is true, and it may be unset independently of sprite.
            /// </summary>
            public Sprite LargeSprite;
        }

        [System.Serializable]
        private class InputEntry
        {
            /// <summary>
            /// An entry whose type is left at this default answers lookups for InputType.Closed.
            /// </summary>
            public InputType type = InputType.Closed;
            public Sprite sprite;
        }

        [System.Serializable]
        private class EssenceEntry
        {
            /// <summary>
            /// As with input entries, an entry left at this default is what a lookup for
            /// EssenceType.Unknown finds.
            /// </summary>
            public EssenceType type = EssenceType.Unknown;
            public Sprite LargeSprite;
            public Sprite LargeNonActiveSprite;
            public Sprite SmallSprite;
            public Sprite SmallNonActiveSprite;
            public Sprite NoBackground;
            public Sprite Symbol;
        }

        /// <summary>
        /// The first entry whose type matches wins, so duplicate types in the array are ignored
        /// after the first. largeIcon chooses LargeSprite over sprite.
        /// </summary>
        public Async<Sprite> GetResourceIcon(ResourceType type, bool largeIcon = false)
        {
            // Linear scan on every call with nothing cached, so the cost grows with the array
            // length.
            var entry = _resourceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing resource icon for " + type);
                // No result is remembered, so the warning repeats on every call for the same
                // missing type.
                return Async<Sprite>.MakePrecompleted(null);
            }

            // For a Wood entry with only sprite set, GetResourceIcon(Wood, true) returns a
            // completed Async holding null; there is no fallback to the small sprite.
            return Async<Sprite>.MakePrecompleted(largeIcon ? entry.LargeSprite : entry.sprite);
        }

        public Async<Sprite> GetInputIcon(InputType type)
        {
            // Same first-match scan as the resource lookup, over the input array.
            var entry = _inputIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            // Input entries carry one sprite, so there is no size choice here.
            return Async<Sprite>.MakePrecompleted(entry.sprite);
        }

        /// <summary>
        /// The essence getters all search the same array and differ only in which sprite field is
        /// returned; a matched entry with an unset field still returns null, with no warning.
        /// </summary>
        public Async<Sprite> GetLargeEssenceIcon(EssenceType type)
        {
            // Each essence getter repeats this scan on its own; fetching several variants of one
            // type costs one search per call.
            var entry = _essenceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            return Async<Sprite>.MakePrecompleted(entry.LargeSprite);
        }
        public Async<Sprite> GetLargeNonActiveEssenceIcon(EssenceType type)
        {
            var entry = _essenceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            // Same entry as GetLargeEssenceIcon finds; only the returned field differs.
            return Async<Sprite>.MakePrecompleted(entry.LargeNonActiveSprite);
        }

        public Async<Sprite> GetSmallEssenceIcon(EssenceType type)
        {
            var entry = _essenceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            return Async<Sprite>.MakePrecompleted(entry.SmallSprite);
        }

        public Async<Sprite> GetEssenceIconWithoutBackground(EssenceType type)
        {
            var entry = _essenceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            return Async<Sprite>.MakePrecompleted(entry.NoBackground);
        }

        public Async<Sprite> GetSmallNonActiveEssenceIcon(EssenceType type)
        {
            var entry = _essenceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            // Small counterpart of the field returned by GetLargeNonActiveEssenceIcon.
            return Async<Sprite>.MakePrecompleted(entry.SmallNonActiveSprite);
        }

        public Async<Sprite> GetEssenceSymbol(EssenceType type)
        {
            var entry = _essenceIcons.FirstOrDefault(x => x.type == type);
            if (entry == null)
            {
                Debug.LogWarning("Missing input icon for " + type);
                return Async<Sprite>.MakePrecompleted(null);
            }

            return Async<Sprite>.MakePrecompleted(entry.Symbol);
        }

        /// <summary>
        /// Synchronous, unlike the other lookups, and returns null when no troop icon is assigned.
        /// </summary>
        public Sprite GetTroopIcon()
        {
            // Returned as-is with no warning when unset, unlike the array lookups.
            return _troopIcon;
        }
    }
}
