/*
 * Holds one player's lobby settings and draws them into a details panel. The panel starts with a
 * header showing the player's name in the team color, then lists the income, troop production and
 * XP multipliers and the marketplace choice, each under a yellow label. It ends with a label
 * saying whether default or adjusted settings are in use. Callers fill the public fields before
 * Draw runs, and Draw only reads them.
 */
using System;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using HorizontalAlignment = SongsOfConquest.Client.HorizontalAlignment;
using VerticalAlignment = SongsOfConquest.Client.VerticalAlignment;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyPlayerSettingsDetails : IDetails
    {
        public string PlayerName;
        public float IncomeMultiple;
        public float TroopProductionMultiple;
        public bool StartWithMarketPlace;
        public float XPBonusMultiple;
        public Color TeamColor;
        public bool UsingDefaultSettings;
        
        /// <summary>
        /// Always placed in the secondary top-left frame, whatever IsSecondary is set to.
        /// </summary>
        public DetailsFrame Frame => DetailsFrame.SecondaryTopLeft;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText("Lobby/PlayerSettingsMenu/Header"), PlayerName, TeamColor, FontType.T3, FontType.T0, HorizontalAlignment.Center, VerticalAlignment.Center);
            drawer.AddImageDivider();
            
            // Income Multiple
            drawer.AddText(loc.GetText("Lobby/PlayerSettingsMenu/IncomeMultiple"), FontType.T0, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Yellow);
            // Shown with two decimals. A value within 0.001 of 1 counts as unchanged and is drawn
            // white, and anything else is highlighted: 1.0 shows a white 1.00, and 1.25 shows a
            // highlighted 1.25. The troop and XP rows below follow the same rule.
            drawer.AddText(IncomeMultiple.ToString("0.00"), FontType.T1, HorizontalAlignment.Center, VerticalAlignment.Center, Math.Abs(IncomeMultiple - 1f) < 0.001f ?  FontColor.White : FontColor.Highlight);
            
            // Troop Production Multiple
            drawer.AddImageDivider();
            drawer.AddText(loc.GetText("Lobby/PlayerSettingsMenu/TroopProductionMultiple"), FontType.T0, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Yellow);
            drawer.AddText(TroopProductionMultiple.ToString("0.00"), FontType.T1, HorizontalAlignment.Center, VerticalAlignment.Center, Math.Abs(TroopProductionMultiple - 1f) < 0.001f ? FontColor.White : FontColor.Highlight);
            
            // Start With Marketplace
            drawer.AddImageDivider();
            drawer.AddText(loc.GetText("Lobby/PlayerSettingsMenu/StartWithMarketplaceToggle"), FontType.T0, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Yellow);
            // Unlike the multipliers, the marketplace value is highlighted when true and white
            // when false.
            drawer.AddText(loc.GetText(StartWithMarketPlace ? "Common/Yes" : "Common/No"), FontType.T1, HorizontalAlignment.Center, VerticalAlignment.Center, StartWithMarketPlace ? FontColor.Highlight : FontColor.White);
            
            // XP Bonus Multiple
            drawer.AddImageDivider();
            drawer.AddText(loc.GetText("Lobby/PlayerSettingsMenu/XPBonusMultiple"), FontType.T0, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Yellow);
            drawer.AddText(XPBonusMultiple.ToString("0.00"), FontType.T1, HorizontalAlignment.Center, VerticalAlignment.Center, Math.Abs(XPBonusMultiple - 1f) < 0.001f ? FontColor.White :  FontColor.Highlight);
            
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SIZE_L);
            // The default-settings text gets the WarmStone style and the adjusted text gets the
            // Highlight style, each applied to the localized string before drawing.
            var usingSettingString = UsingDefaultSettings ? loc.GetText("Lobby/PlayerSettingsMenu/DefaultSettings").WarmStone() : loc.GetText("Lobby/PlayerSettingsMenu/AdjustedSettings").Highlight();
            drawer.AddLabelWithImage(usingSettingString, InputType.NoInput);

        }

    }
}
