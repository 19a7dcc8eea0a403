/*
 * Describes a full-stack troop upgrade shown in a hex frame. Draw adds a localized title on the
 * team color, then two full-size spaces, then the cost list with zero amounts hidden.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public struct UpgradeFullStackDetails : IDetails
    {
        public CostDetails Cost;
        public Color TeamColor;
        public DetailsFrame Frame => DetailsFrame.Hex;

        private bool _isSecondary;

        public bool IsSecondary
        {
            get => _isSecondary;
            set => _isSecondary = value;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            Client.UI.FontManifest.Load();
            // The empty subheader string applies the team color as the background while keeping
            // the subheader hidden.
            drawer.AddHeaderDivider(
                text: loc.GetText("Adventure/TroopHUD/UpgradeFullStack"),
                subHeaderText: string.Empty,
                backgroundColor: TeamColor,
                type: FontType.Header1,
                subHeaderType: FontType.Info2,
                horizontalAlignment: HorizontalAlignment.Center,
                verticalAlignment: VerticalAlignment.Middle);
            
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Full);
           
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Full);
            
            // Set before drawing so that zero-amount resources are left out. The flag stays set on
            // this instance's Cost afterwards.
            Cost.HideZeroCosts = true;
            Cost.Draw(drawer, loc);
        }
    }
}
