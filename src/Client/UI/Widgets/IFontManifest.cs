/*
 * Read access to a font manifest: colour, font entry and size lookups.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public interface IFontManifest
    {
        Color GetColor(FontColor fontColor);

        FontManifest.FontEntry GetFont(FontType fontType);

        FontManifestSize GetSize();
    }
}
