/*
 * Fills a small plain details panel that describes a commander definition in the lobby. Draw adds,
 * from top to bottom, a header with the localized name and description, four stat rows, the
 * starting troops, the skills, an optional specializations block and bottom padding, with a
 * divider between sections. WielderDef and FactionLookup must be set before Draw. BacteriaLookup
 * is used only when the commander has specializations.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;

using System.Linq;

using UnityEngine;

using FontColor = SongsOfConquest.Client.UI.FontColor;
using FontType = SongsOfConquest.Client.UI.FontType;
using HorizontalAlignment = SongsOfConquest.Client.HorizontalAlignment;
using VerticalAlignment = SongsOfConquest.Client.VerticalAlignment;


namespace SongsOfConquest.Client.Lobby
{
    public class CommanderLobbyDetails : IDetails
    {
        /// <summary>
        /// Never assigned, so the header always gets a clear color.
        /// </summary>
        private Color TeamColor = Color.clear;
        public ICommanderDefinition WielderDef;
        public IBacteriaLookup BacteriaLookup;
        public IFactionLookup FactionLookup;

        public DetailsFrame Frame => DetailsFrame.SmallPlain;

        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // These are keys; they are localized in the header call below.
            string nameKey = WielderDef.NameKey;
            string description = WielderDef.DescriptionKey;
            ICommanderStats commanderStats = WielderDef.Stats;

            //Draw the header first
            drawer.AddHeaderDivider(loc.GetText(nameKey), loc.GetText(description).Italic(),
               TeamColor, FontType.H4, FontType.H3, HorizontalAlignment.Center, VerticalAlignment.Center);

            //Draw the stats
            drawer.AddTextWithBackground("Commanders/Details/CommanderStat/Offense".Localize(loc), commanderStats.Offense.ToString());
            drawer.AddTextWithBackground("Commanders/Details/CommanderStat/Defense".Localize(loc), commanderStats.Defense.ToString());
            drawer.AddTextWithBackground("Commanders/Details/CommanderStat/Movement".Localize(loc), commanderStats.Movement.ToString());
            drawer.AddTextWithBackground("Commanders/Details/CommanderStat/View".Localize(loc), commanderStats.ViewRadius.ToString());

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            drawer.AddImageDivider();
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

            //Draw the troops
            drawer.AddText(loc.GetText("Adventure/PurchaseWielderMenu/TroopsAtStartHeader"), FontType.H5, HorizontalAlignment.Center,
               VerticalAlignment.Center, FontColor.LightGray);

            //Loop through units and add them
            for (int i = 0; i < WielderDef.Units.Length; i++)
            {
                // The unit definition supplies only the name; the count comes from the commander's
                // own unit entry.
                IUnitDefinition unitDef = FactionLookup.GetUnit(WielderDef.Units[i]);
                int unitSize = WielderDef.Units[i].Size;
                string unitText = loc.GetText(unitDef.NameKey).Sand();
                // A Size of 12 gives "12 " followed by the localized unit name.
                string unitFullText = string.Format("{0} {1}", unitSize, unitText);
                drawer.AddText(unitFullText, FontType.H3, HorizontalAlignment.Center,
                VerticalAlignment.Center, FontColor.White);
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            drawer.AddImageDivider();
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            drawer.AddText(loc.GetText("Commanders/Tooltip/Skills"), FontType.H5, HorizontalAlignment.Center,
              VerticalAlignment.Center, FontColor.LightGray);

            // Drops only the Newcomer skill at level 3, while other Newcomer levels are still
            // listed; for example [Newcomer 1, Newcomer 3] lists just Newcomer 1.
            SkillReference[] skills = WielderDef.Skills.
                ToList()
                .Where(x =>
            {
                if (x.Skill == SkillTypes.Newcomer && x.Level == 3)
                {
                    return false;
                }
                return true;
            }).
             ToArray();

            //Loop through skills and add them
            for (int i = 0; i < skills.Length; i++)
            {
                string skillText = loc.GetText(skills[i].GetLocalizationNameKey());
                drawer.AddText(skillText, FontType.H3, HorizontalAlignment.Center,
                VerticalAlignment.Center, FontColor.White);
            }

            // The whole section, its header included, is skipped when Specializations is null or
            // empty.
            if (WielderDef.Specializations != null && WielderDef.Specializations.Length > 0)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                drawer.AddImageDivider();
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                drawer.AddText(loc.GetText("Commanders/Tooltip/Specializations"), FontType.H5, HorizontalAlignment.Center,
                 VerticalAlignment.Center, FontColor.LightGray);
                // Every specialization is looked up with a fixed ScalingLevel of 1 rather than any
                // value taken from the commander.
                var bacteriaDetails = WielderDef.Specializations?.Select(x =>
                    BacteriaLookup.GetDetails(x.BacteriaType, x.DurationType, x.DurationLength,
                        new BacteriaCasterInformation { ScalingLevel = 1 })).ToList();

                // The full list is passed in a single call, and the result is added as one text
                // element.
                drawer.AddText(DetailUtilities.GetBacteriaDescriptions(bacteriaDetails, loc, false), FontType.H3, HorizontalAlignment.Center,
                VerticalAlignment.Center, FontColor.White);
            }

            //Add a bit of size at the bottom
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.X4Large);
        }
    }
}
