/*
 * Replaces the font of every TextMeshProUGUI under this object with the NotoSans regular font
 * taken from the font manifest.
 */
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Mods
{
    public class FenneliaModIOBrowserUtilityBehaviour : MonoBehaviour
    {
        public void ReplaceAllFontsWithUniversal()
        {
            var fontManifest = FontManifest.Load();
            var font = fontManifest.GetFont(FontType.NotoSans_Regular);

            // Passing true also collects inactive children, so hidden panels get the new font as
            // well.
            var textMeshes = GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (var textMesh in textMeshes)
            {
                textMesh.font = font.Font as TMP_FontAsset;
            }
        }
    }
}
