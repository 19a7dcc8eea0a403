/*
 * Fills a small plain details panel for a faction in the lobby, made of a header with the
 * localized title and lore followed by large padding.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

using UnityEngine;

using FontType = SongsOfConquest.Client.UI.FontType;
using HorizontalAlignment = SongsOfConquest.Client.HorizontalAlignment;
using VerticalAlignment = SongsOfConquest.Client.VerticalAlignment;


namespace SongsOfConquest.Client.Lobby
{
    public class FactionLobbyDetails : IDetails
    {
        /// <summary>
        /// Never assigned, so the header color is always clear.
        /// </summary>
        private Color TeamColor = Color.clear;
        public string TitleKey;
        public string LoreText;

        public DetailsFrame Frame => DetailsFrame.SmallPlain;

        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // LoreText goes through GetText just as TitleKey does, so it holds a localization key
            // and not display text.
            drawer.AddHeaderDivider(loc.GetText(TitleKey), loc.GetText(LoreText).Italic(),
              TeamColor, FontType.H6, FontType.H1, HorizontalAlignment.Center, VerticalAlignment.Center);

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
        }
    }
}
