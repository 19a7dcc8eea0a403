/*
 * Pairs one faction building's research categories with its faction index and name key, so
 * categories can be grouped by faction after all buildings are collected.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.GameActions;

namespace SongsOfConquest.Client.Menu.Research
{
	public struct ResearchCodexFactionBuildingData
	{
		public int FactionIndex { get; }
		public string MapEntityNameKey { get; }
		public List<ResearchCategory> ResearchCategories { get; }

		public ResearchCodexFactionBuildingData(int factionIndex, string mapEntityNameKey, List<ResearchCategory> researchCategories)
		{
			FactionIndex = factionIndex;
			MapEntityNameKey = mapEntityNameKey;
			ResearchCategories = researchCategories;
		}

	}
}
