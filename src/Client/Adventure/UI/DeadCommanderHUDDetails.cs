/*
 * Fills a small details frame for a dead commander: its localized name as a header, its level
 * computed from experience, then one revive message. Draw only reads the public fields, so the
 * caller sets them before drawing.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class DeadCommanderHUDDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.Small;
        public CommanderDetails CommanderDetails;
        public ICommanderStats Stats;
        public bool TooSoonToRevive;
        public bool IsSecondary { get; set; }
        public int RoundsUntilFree;
		
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText(CommanderDetails.Description.NameKey));
            drawer.AddImageDivider();
            // The level is not stored; it is recalculated from Stats.Experience on each draw.
            drawer.AddTextWithBackground("Commanders/Tooltip/Level".Localize(loc), CommanderLevelUtility.GetLevelFromExperience(Stats.Experience).ToString());
            drawer.AddImageDivider();
            // The anonymous object passes RoundsUntilFree as a named value to the localized texts
            // that use it.
            var secondParam = new { RoundsUntilFree };
            // TooSoonToRevive overrides the round count. Otherwise RoundsUntilFree 3 shows the
            // paid-revive text, while 0 or below shows the free one.
            if (TooSoonToRevive)
            {
                drawer.AddText(loc.GetText("Adventure/DeadCommanderHUDDetails/Description/TooSoonToRevive", secondParam), fontType: Client.UI.FontType.LargeStandard, fontColor: Client.UI.FontColor.Negative);
            }
            else if (RoundsUntilFree > 0)
            {
                drawer.AddText(loc.GetText("Adventure/DeadCommanderHUDDetails/Description/ReviveForACost", secondParam), fontType: Client.UI.FontType.LargeStandard, fontColor: Client.UI.FontColor.Negative);
            }
            else
            {
                drawer.AddText(loc.GetText("Adventure/DeadCommanderHUDDetails/Description/ReviveForFree"), fontType: Client.UI.FontType.LargeStandard, fontColor: Client.UI.FontColor.Negative);
            }
            drawer.AddSpace();
        }
    }
}
