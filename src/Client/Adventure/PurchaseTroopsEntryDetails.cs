/*
 * Holds the tooltip data for one troop in the troop purchase list and draws it. The caller fills
 * the public fields, then calls Draw. Draw first shows the troop's own details. Unless the troop
 * is being produced or comes from a dwelling, it then adds the base cost and the buildings that
 * can produce the troop. Only Cost is checked for null.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Adventure
{
	public class PurchaseTroopsEntryDetails : IDetails
	{
		public AdventureTroopDetails TroopDetails;
		public bool IsCurrentlyProducing;
		public List<BuildingsThatProduceInfo> UnitProducingBuildings;
		public bool IsDwelling;
		public Cost Cost;
		public bool IsSecondary { get; set; }

		public DetailsFrame Frame => DetailsFrame.Complex;

		public void SetUseSidePanels(bool useSidePanels)
		{
			TroopDetails.UseSidePanels = useSidePanels;
		}

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			TroopDetails.Draw(drawer, loc);

			// Producing or dwelling troops stop after the troop section, so they get no cost and
			// no producer list. This early return also keeps the loop below from reading
			// UnitProducingBuildings when the caller left it null.
			if (IsCurrentlyProducing || IsDwelling)
				return;

			if (Cost != null)
			{
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Massive);
				drawer.AddTextLeftRight(loc.GetText("Adventure/BuildMenu/Cost"), string.Empty);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Massive);

				// The last argument alternates by index: rows 0, 2, 4 pass false and rows 1, 3, 5
				// pass true.
				for (int i = 0; i < Cost.SortedCostEntries.ToList().Count; i++)
				{
					Cost.CostEntry costEntry = Cost.SortedCostEntries.ToList()[i];
					drawer.AddEntry(drawer.GetResourceIcon((int) costEntry.Type, true), costEntry.Amount.ToString(), string.Empty, i % 2 != 0);
				}
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Massive);
			}

			drawer.AddTextLeftRight(loc.GetText("Units/Tooltip/BuildingsThatProduce").ToUpper(), string.Empty);
			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Massive);

			foreach (BuildingsThatProduceInfo info in UnitProducingBuildings)
			{
				if (info.RequiredLevel == 1)
				{
					// If the required level is 1 (the lowest building level) don't show the level text
					drawer.AddText(loc.GetText(info.BuildingNameKey) ?? "", SongsOfConquest.Client.UI.FontType.DefaultRegular, HorizontalAlignment.Left, VerticalAlignment.Middle, SongsOfConquest.Client.UI.FontColor.PrimaryAccent);
				}
				else
				{
					string buildingName = loc.GetText(info.BuildingNameKey);
					// Levels above 1 use a localized template filled with the building name and
					// RequiredLevel. For example, a building needed at level 3 is shown through
					// this template rather than by its bare name.
					drawer.AddText(loc.GetText("Units/Tooltip/BuildingsThatProduce/SpecificLevel", new {buildingName, info.RequiredLevel}), SongsOfConquest.Client.UI.FontType.DefaultRegular, HorizontalAlignment.Left, VerticalAlignment.Middle, SongsOfConquest.Client.UI.FontColor.PrimaryAccent);
				}
			}
		}

		public class BuildingsThatProduceInfo
		{
			public string BuildingNameKey;
			public int RequiredLevel;
		}
	}
}
