/*
 * Carries one research stack and its category as a codex entry's identifier, for drawing that
 * stack's page.
 */
using SongsOfConquest.Common.GameActions;

namespace SongsOfConquest.Client.Menu.Research
{
	public struct CodexResearchContentData
	{
		public ResearchStack Stack { get; }
		public ResearchCategory Category { get; }

		public CodexResearchContentData(ResearchStack researchStack, ResearchCategory category)
		{
			Stack = researchStack;
			Category = category;
		}

	}
}
