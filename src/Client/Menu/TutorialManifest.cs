/*
 * Lists tutorial entries adapted to a given input mode, gamepad type and platform. Each list is
 * built once from the authored TutorialEntry assets and cached for that combination.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.SocialPlatforms;
using Platform = SongsOfConquest.SocialPlatforms.Platform;

namespace SongsOfConquest.Client.Menu
{
    [CreateAssetMenu(fileName = "TutorialManifest", menuName = "Commanders/TutorialManifest")]
    public class TutorialManifest : AbstractManifest<TutorialEntry>, ITutorialManifest
    {
        private readonly Dictionary<(InputMode, GamepadType, Platform), List<ITutorialEntry>> _cache = new();
        public IEnumerable<ITutorialEntry> GetAll(InputMode currentInputMode, GamepadType gamepadType, Platform currentPlatform)
        {
            (InputMode, GamepadType, Platform) key = (currentInputMode, gamepadType, currentPlatform);
            // The cache is never cleared, so later calls for the same combination return the same
            // list instance.
            if(!_cache.TryGetValue(key, out List<ITutorialEntry> cache))
            {
                cache = _objects.Select(entry => entry.CreateFor(currentInputMode, gamepadType, currentPlatform)).ToList();
                _cache[key] = cache;
            }

            return cache;
        }
        public ITutorialEntry GetEntry(ushort id, InputMode currentInputMode, GamepadType gamepadType, Platform currentPlatform)
        {
            // Returns null when no entry has the id, which TutorialManager reads as missing;
            // SingleOrDefault throws if two entries share it.
            return GetAll(currentInputMode, gamepadType, currentPlatform).SingleOrDefault(x => x.Id == id);
        }

        protected override string StripNameForEnum(string enumName)
        {
            return enumName.Replace("Tutorial", string.Empty);
        }
    }
}
