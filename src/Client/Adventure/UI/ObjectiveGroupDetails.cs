using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Objectives;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
	/// <summary>
	/// ObjectiveGroupDetails is the object that handles displaying the objective group details --
	/// a list of all objectives that are currently part of the same group as a particular objective.
	/// </summary>
	public class ObjectiveGroupDetails : IDetails
	{
		public DetailsFrame Frame => DetailsFrame.OBJECTIVE;
		public bool         IsSecondary      { get; set; }
		public List<Objective> Objectives;

		/// <summary>
		/// Objectives must hold at least one entry, since the header reads the group name from the
		/// first one.
		/// </summary>
		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			// Header.
			drawer.AddHeaderDivider(
				loc.GetText(Objectives[0].objectiveGroup),
				string.Empty,
				Color.clear,
				FontType.FONT_TOOLTIP_BOLD_24_EAVE_BROWN,
				FontType.FONT_TOOLTIP_193B51,
				HorizontalAlignment.MIDDLE,
				VerticalAlignment.MIDDLE
			);
			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.BIG);

			// Description.
			drawer.AddTextLeftRight(loc.GetText("Adventure/ObjectivesHUD/ObjectiveGroupTooltip/Header"), string.Empty);
			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.BIG);
			
			// Objectives.
			for (int i = 0; i < Objectives.Count; i++)
			{
				// Counts as done at full progress, or when both current and max values are zero;
				// this matches the zero/zero rule the HUD entry applies.
				bool isDone = Objectives[i].progress >= 1f || (Objectives[i].currentValue == 0 && Objectives[i].maxValue == 0);
				// Odd rows pass true, so that flag alternates from one row to the next.
				drawer.AddEntry(
					null,
					loc.GetText(Objectives[i].name),
					isDone ? "<objective_complete>" : "<objective_incomplete>",
					i % 2 != 0
				);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SMALL);
			}
		}
	}
}
