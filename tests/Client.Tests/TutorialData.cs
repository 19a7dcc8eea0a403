using System.Collections.Generic;
using System.Reflection;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace Client.Tests
{
    internal static class TutorialData
    {
        // A tutorial entry of that type, as the game's tutorial manifest holds it.
        internal static TutorialEntry Add(ITutorialManifest manifest, TutorialType type)
        {
            var entry = ScriptableObject.CreateInstance<TutorialEntry>();
            typeof(ManifestableObject).GetField("_id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(entry, (ushort)type);
            ((List<TutorialEntry>)typeof(AbstractManifest<TutorialEntry>).GetField("_objects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manifest)).Add(entry);
            return entry;
        }
    }
}
