/*
 * Renders the explanation panel for a random event as a column of centred subheading lines, all
 * within Draw. Draw writes a heading for how the requirements are evaluated, one line per
 * requirement in definition order, and a closing line with the chance as a whole percentage.
 * Result and Definition must both be set before Draw runs, because the text reads from both.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
	/// <summary>
	/// The menu creates an instance with Result and Definition set, and hands it to a UI transform.
	/// Frame returns the default DetailsFrame, and IsSecondary is a plain settable flag.
	/// </summary>
	public class RandomEventExplanationDetails : IDetails
	{
		public RandomEventResult Result;
		public IRandomEventDefinition Definition;

		public DetailsFrame Frame => default(DetailsFrame);
		public bool IsSecondary { get; set; }

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			// The evaluation-type enum name is appended to the key path, so each enum member needs
			// its own localization entry.
			drawer.AddText(loc.GetText($"Adventure/RandomEventsMenu/Details/EvaluationType/{Definition.RequirementEvaluationType}"), FontType.SUBHEADING, HorizontalAlignment.CENTER, VerticalAlignment.MIDDLE, FontColor.STANDARD);

			// Requirement types are grouped by which arguments their localized template takes.
			// Every type is still looked up under its own key, built from its enum name.
			foreach (RandomEventRequirement req in Definition.Requirements)
			{
				string text = string.Empty;
				switch (req.RequirementType)
				{
					case RandomEventRequirementType.Procgen:
					case RandomEventRequirementType.AdventureTurn:
					case RandomEventRequirementType.Difficulty:
					case RandomEventRequirementType.TeamsRemainingCount:
					case RandomEventRequirementType.AdventureTimeProgressed:
						text = loc.GetText($"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}", req.Value);
						break;
					case RandomEventRequirementType.ResourceReceived:
					case RandomEventRequirementType.ResourceReceivedThisGame:
						// The amount and resource type are wrapped in a Resource, which formats
						// the amount together with the resource name.
						text = loc.GetText($"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}", new Common.Economy.Resource(req.ResourceType, req.Value).ToLocalizedString(loc, true, true));
						break;
					case RandomEventRequirementType.RandomEventHappened:
					case RandomEventRequirementType.RandomEventHappenedThisSession:
						// The event name passed here comes from the result's own EventReference,
						// not from a field of the requirement.
						text = loc.GetText($"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}", Result.EventReference.UniqueName);
						break;
					case RandomEventRequirementType.HasEntity:
					case RandomEventRequirementType.DoesNotHaveEntity:
						text = loc.GetText($"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}", req.Value, req.EntityType.ToString());
						break;
					case RandomEventRequirementType.RecipientHasArtifact:
					case RandomEventRequirementType.RecipientDoesNotHaveArtifact:
						// For both unit and artifact checks, the recipient passed is the
						// definition's recipient enum name, not the name of an actual commander.
						text = loc.GetText($"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}", Definition.EventRecipient.ToString(), req.ArtifactType.ToString());
						break;
					case RandomEventRequirementType.RecipientHasUnit:
					case RandomEventRequirementType.RecipientDoesNotHaveUnit:
					case RandomEventRequirementType.RecipientHasUnitUpgrade:
					case RandomEventRequirementType.RecipientDoesNotHaveUnitUpgrade:
						text = loc.GetText($"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}", Definition.EventRecipient.ToString(), req.Value, req.FactionIndex, req.UnitIndex);
						break;
					default:
						// Unlisted requirement types skip localization and show the key path
						// itself as their line.
						text = $"Adventure/RandomEventsMenu/Details/Requirement/{req.RequirementType}";
						break;
				}

				drawer.AddText(text, FontType.SUBHEADING, HorizontalAlignment.CENTER, VerticalAlignment.MIDDLE, FontColor.STANDARD);
			}

			// The chance is scaled to a percentage and rounded to an int. For example, a
			// ChanceOfHappening of 0.254 becomes 25.4, which rounds to 25.
			drawer.AddText(loc.GetText("Adventure/RandomEventsMenu/Details/ChanceOfHappening", Mathf.RoundToInt(Definition.ChanceOfHappening * 100f)), FontType.SUBHEADING, HorizontalAlignment.CENTER, VerticalAlignment.MIDDLE, FontColor.STANDARD);
		}
	}
}
