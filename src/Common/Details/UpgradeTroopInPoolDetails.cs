/*
 * Describes upgrading a number of troops in the pool from one troop type to another, shown in a
 * circle frame. Draw adds a team-colored localized title and a space. It then adds a centered
 * sentence built from the amount and both troop names, each colored differently, followed by
 * another space and the cost list with zero amounts hidden.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public struct UpgradeTroopInPoolDetails : IDetails
    {
        public string SourceTroopName;
        public string TargetTroopName;
        public int Amount;
        public CostDetails Cost;
        public Color TeamColor;
        public DetailsFrame Frame => DetailsFrame.Circle;

        private bool _isSecondary;

        public bool IsSecondary
        {
            get => _isSecondary;
            set => _isSecondary = value;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Loaded here because its colors are needed to mark up the description arguments
            // below.
            var fontManifest = Client.UI.FontManifest.Load();
            drawer.AddHeaderDivider(
                text: loc.GetText("Adventure/TooltipInstruction/UpgradeTroopInPool/Title"),
                subHeaderText: string.Empty,
                backgroundColor: TeamColor,
                type: FontType.Header1,
                subHeaderType: FontType.Info2,
                horizontalAlignment: HorizontalAlignment.Center,
                verticalAlignment: VerticalAlignment.Middle);
            
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Full);
            
            // Example: an Amount of 5 becomes "(5)" in the Trait color. The source name uses the
            // Header color and the target name uses Yellow.
            string amountText = $"({Amount.ToString()})".Color(fontManifest.GetColor(FontColor.Trait));
            string sourceTroopName = SourceTroopName.Color(fontManifest.GetColor(FontColor.Header));
            string targetTroopName = TargetTroopName.Color(fontManifest.GetColor(FontColor.Yellow));

            // The three colored pieces are passed as format arguments in the order amount, source,
            // target. The whole localized sentence is then wrapped in the Body color.
            drawer.AddText(
                loc.GetText("Adventure/TooltipInstruction/UpgradeTroopInPool/Description", amountText, sourceTroopName, targetTroopName).Color(fontManifest.GetColor(FontColor.Body)),
                fontType: FontType.Info2,
                horizontalAlignment: HorizontalAlignment.Center,
                verticalAlignment: VerticalAlignment.Middle,
                fontColor: FontColor.Header);
            
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Full);
            
            // Zero-amount resources are hidden before the cost list is drawn. The flag stays set
            // on this instance's Cost afterwards.
            Cost.HideZeroCosts = true;
            Cost.Draw(drawer, loc);
        }
    }
}
