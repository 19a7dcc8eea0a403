/*
 * Describes a non-aggression pact with another player as a tooltip widget. The caller fills the
 * four public fields, then Draw renders a header in the remote team's color that names the remote
 * player, an image divider, and one status line per side saying whether that side is friendly or
 * hostile.
 */
using SongsOfConquest.Client.Gamestate.Facade;
using UnityEngine;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Cartography;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using Cartography;
using SongsOfConquest.Common.Localization;
using Newtonsoft.Json;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class NonAggressionPactDetails : IDetails
    {
        /// <summary>
        /// Chooses the local status word: true shows the friendly text colored positive, false
        /// shows the hostile text colored negative.
        /// </summary>
        public bool LocalTeamIsFriendly;
        public bool RemoteTeamIsFriendly;
        public Color RemoteTeamColor;
        public string RemotePlayerName;

        /// <summary>
        /// Fixed for every instance, so these details always render in the widget frame.
        /// </summary>
        public DetailsFrame Frame => DetailsFrame.Widget;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(
                loc.GetText("Adventure/NonAggressionPact/TooltipTitle"),
                loc.GetText("Adventure/NonAggressionPact/TooltipDescription", RemotePlayerName.Highlight()),
                RemoteTeamColor,
                FontType.BigLabel,
                FontType.SmallLabel
            );

            drawer.AddImageDivider();

            drawer.AddSpace();
            drawer.AddText(loc.GetText("Adventure/NonAggressionPact/LocalStatusLabel", LocalTeamIsFriendly ?
                loc.GetText("Adventure/NonAggressionPact/FriendlyStatus").ColorPositive() :
                loc.GetText("Adventure/NonAggressionPact/HostileStatus").ColorNegative()),
                FontType.SmallLabel,
                horizontalAlignment: HorizontalAlignment.Left,
                verticalAlignment: VerticalAlignment.Left,
                fontColor: UI.FontColor.Default);
            // Unlike the local line, this label is formatted with two arguments, the plain remote
            // name followed by the colored status, so its localized text needs a slot for each.
            drawer.AddText(loc.GetText("Adventure/NonAggressionPact/RemoteStatusLabel",
                RemotePlayerName, 
                RemoteTeamIsFriendly ?
                    loc.GetText("Adventure/NonAggressionPact/FriendlyStatus").ColorPositive() :
                    loc.GetText("Adventure/NonAggressionPact/HostileStatus").ColorNegative()),
                FontType.SmallLabel,
                horizontalAlignment: HorizontalAlignment.Left,
                verticalAlignment: VerticalAlignment.Left,
                fontColor: UI.FontColor.Default);
            drawer.AddSpace();
        }
    }
}
