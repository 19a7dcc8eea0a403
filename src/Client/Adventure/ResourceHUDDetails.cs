/*
 * Builds the details panel for one resource in the adventure HUD. When there are income entries,
 * Draw writes a header, then one row per income source (the group's summed amount for
 * ResourceType), then an extra row for the share of TotalIncome that comes from IncomeMultiplier.
 * Otherwise it shows only the resource name. Frame uses the same emptiness test, so the layout and
 * the frame stay in step.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Color = UnityEngine.Color;

namespace SongsOfConquest.Client.Adventure
{
    public class ResourceHUDDetails : IDetails
    {
        public List<IncomeRegistryEntry> ResourceEntries = new List<IncomeRegistryEntry>();
        
        public ResourceType ResourceType;
        public int TotalIncome;
        public Color Color;
        public float IncomeMultiplier;

        /// <summary>
        /// A null or empty entry list gives the Screen frame, matching the name-only branch of
        /// Draw.
        /// </summary>
        public DetailsFrame Frame => this.ResourceEntries is { Count: > 0 } ? DetailsFrame.CameraFacing : DetailsFrame.Screen;

        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (this.ResourceEntries is { Count: > 0 })
            {
                //head
                drawer.AddHeaderDivider(loc.GetText($"Common/Resource/{this.ResourceType}"), "", this.Color,
                    FontType.Regular, FontType.Headline, HorizontalAlignment.Left, VerticalAlignment.Top);

                //list
                drawer.AddTextLeftRight(loc.GetText($"Common/Details/GeneratesResources"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);

                // Grouping by source type merges entries of the same source into one row. Rows
                // follow the order in which each source first appears in ResourceEntries.
                List<IGrouping<IncomeSourceType, IncomeRegistryEntry>> groupedEntries = this.ResourceEntries
                    .GroupBy(x => x.IncomeSourceType).ToList();

                int index = 0;
                for (; index < groupedEntries.Count; index++)
                {
                    IGrouping<IncomeSourceType, IncomeRegistryEntry> grp = groupedEntries[index];

                    // Only this resource's part of each entry's income is summed. For example, two
                    // entries giving 3 and -1 produce one row showing +2.
                    int amount = grp.Sum((entry) => entry.Income.GetAmount(this.ResourceType));
                    string amountString = amount.ToString();
                    // Zero counts as a gain and shows as "+0". This differs from the multiplier
                    // row, which is skipped when its amount is zero.
                    if (amount >= 0) amountString = ("+" + amountString).White().Bold();
                    else amountString = amountString.SoftRed().Bold();

                    string text = loc.GetText($"Adventure/ResourceHUDDetails/IncomeSourceExplanation", amountString,
                        loc.GetText($"Adventure/ResourceHUD/IncomeSourceType/{grp.Key}"));

                    drawer.AddEntry(
                        drawer.GetResourceIcon((int)this.ResourceType), //icon
                        text, //text
                        string.Empty,
                        index % 2 != 0);
                }
                
                // TotalIncome is treated as already multiplied. The base is Total/m and the bonus
                // is base*(m-1). For example, Total 15 with m 1.5 gives 10*0.5 = 5, and a raw 2.5
                // rounds to 3.
                int deltaFromMultiplier = (int)Math.Round(this.TotalIncome / this.IncomeMultiplier * (this.IncomeMultiplier - 1), MidpointRounding.AwayFromZero);
                if (deltaFromMultiplier != 0)
                {
                    string amountString = deltaFromMultiplier.ToString();
                    if (deltaFromMultiplier > 0) amountString = ("+" + amountString).White().Bold();
                    else amountString = amountString.SoftRed().Bold();
                
                    string text = loc.GetText($"Adventure/ResourceHUDDetails/IncomeSourceExplanation", amountString,
                        loc.GetText($"Adventure/ResourceHUDDetails/IncomeMultiplier")).Highlight();
                    
                    // After the loop, index equals the group count, so this row continues the
                    // odd/even alternation of the rows above.
                    drawer.AddEntry(
                        drawer.GetResourceIcon((int)this.ResourceType), //icon
                        text, //text
                        string.Empty,
                        index % 2 != 0);
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }
            else
            {
                drawer.AddText(loc.GetText($"Common/Resource/{this.ResourceType}"), FontType.Headline);
            }
        }
    }
}
