/*
 * Declares a view that shows a campaign map definition, a map and a path, with a callback for
 * difficulty changes.
 */
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Map;
using System;

namespace SongsOfConquest.Client.Menu
{
    public interface ICampaignMapSelectedInformationView
    {
        void Show(ICampaignMapDefinition mapDefinition, MapFormat map, string path);

        Action<CampaignDifficulty> OnDifficultyChanged { get; set; }
    }
}
