/*
 * Serves font assets, sizes and colours per font type from an asset, and keeps one process-wide
 * current manifest in static state. Load creates that current manifest lazily, SetCurrent replaces
 * it and pushes it to every registered change handler, and handlers register or unregister through
 * the static methods. Lookups fall back to white or an empty entry when a type has no row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Maps font types to font assets and font colours to colours. Load returns the current
    /// manifest: the one set with SetCurrent, else the "FontManifest" resource, else an empty one
    /// (white text, no font asset).
    /// </summary>
    [CreateAssetMenu(fileName = "FontManifest", menuName = "Commanders/UI/Font Manifest")]
    public class FontManifest : ScriptableObject, IFontManifest
    {
        [Serializable]
        public class FontEntry
        {
            public FontType Type;
            public UnityEngine.Object Font;
            public float Size;
        }

        [Serializable]
        public class ColorEntry
        {
            public FontColor Type;
            public Color Color = Color.white;
        }

        [SerializeField] private FontManifestSize _size;
        [SerializeField] private List<FontEntry> _fonts = new List<FontEntry>();
        [SerializeField] private List<ColorEntry> _colors = new List<ColorEntry>();

        private static IFontManifest _current;
        private static readonly List<IFontManifestChangeHandler> _handlers = new List<IFontManifestChangeHandler>();

        public static IFontManifest Load()
        {
            if (_current == null)
            {
                var asset = Resources.Load<FontManifest>("FontManifest");
                // A missing resource gives a fresh empty instance, so Load never returns null.
                _current = asset != null ? asset : CreateInstance<FontManifest>();
            }
            return _current;
        }

        /// <summary>
        /// Makes the given manifest current and tells every registered handler about it.
        /// </summary>
        public static void SetCurrent(IFontManifest manifest)
        {
            _current = manifest;
            // A copy is iterated so a handler may register or unregister while being told.
            foreach (var handler in _handlers.ToArray())
            {
                // Load is passed rather than the argument, so SetCurrent(null) sends the reloaded
                // resource or an empty manifest.
                handler.OnFontManifestChanged(Load());
            }
        }

        public static void RegisterManifestChangeHandler(IFontManifestChangeHandler handler, bool notifyNow)
        {
            if (!_handlers.Contains(handler))
            {
                _handlers.Add(handler);
            }
            // notifyNow sends the current manifest even when the handler was already registered.
            if (notifyNow)
            {
                handler.OnFontManifestChanged(Load());
            }
        }

        public static bool TryUnregisterManifestChangeHandler(IFontManifestChangeHandler handler)
        {
            return _handlers.Remove(handler);
        }

        public Color GetColor(FontColor fontColor)
        {
            // The first row of the type wins if several share it.
            var entry = _colors.Find(x => x.Type == fontColor);
            return entry != null ? entry.Color : Color.white;
        }

        public FontEntry GetFont(FontType fontType)
        {
            // A missing type yields a new entry with no font asset and a size of 0.
            return _fonts.Find(x => x.Type == fontType) ?? new FontEntry { Type = fontType };
        }

        public FontManifestSize GetSize()
        {
            return _size;
        }
    }
}
