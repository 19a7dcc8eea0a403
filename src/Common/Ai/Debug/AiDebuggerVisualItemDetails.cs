/*
 * Describes one details entry that shows a single text string, centered, in medium white font,
 * inside the main details text area.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiDebuggerVisualItemDetails : IDetails
    {
        public string Text;

        public DetailsFrame Frame => DetailsFrame.MainDetailsTextArea;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Text is drawn exactly as stored; the localization handler goes unused, so the string
            // is never translated here.
            drawer.AddText(Text, FontType.Medium, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.White);
        }
    }
}
