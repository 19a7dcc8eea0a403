/*
 * A debug UI row that shows one AI commander: a portrait, a troop HUD, a name line and a text
 * block with the AI's current region decision, its revival state or army value, and extra AI
 * behaviours. SetCommander must run before Refresh, because every display method reads Commander.
 * SetCommander binds the portrait and troops, fills the troop tooltip and then calls Refresh.
 * After that, the owning window calls Refresh repeatedly to update the text while the same
 * commander stays assigned. The refresh button re-reads commander details into the troop image
 * tooltip, and it is hooked up only while the component is enabled.
 */
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiCommanderInfoEntry : MonoBehaviour
    {
        [SerializeField] CommanderHUDPortrait _portrait;
        [SerializeField] TroopHUD _troops;
        [SerializeField] UITextMesh _commanderNameText;
        [SerializeField] UITextMesh _extraDetailsText;
        [SerializeField] UIImage _troopPortraitImage;
        [SerializeField] UIButton _refreshPortraitTooltipButton;

        [Inject] IClientAdventureFacade _facade;
        /// <summary>
        /// _dataRegistry and _decisionInput hold the AI's per-team data and per-commander
        /// decisions, which Refresh and GetAIConsiderationInfo read.
        /// </summary>
        [Inject] IAiDataRegistry _dataRegistry;
        [Inject] AdventureDecisionInput _decisionInput;

        /// <summary>
        /// Null until SetCommander runs. The window compares its Id against the commander at the
        /// same index to choose between Refresh and SetCommander.
        /// </summary>
        public ICommanderState Commander { get; private set; }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps exactly one handler attached, even
        /// when the window toggles this object on and off.
        /// </summary>
        void OnEnable()
        {
            _refreshPortraitTooltipButton.OnClicked += HandleRefreshTooltip;
        }

        void OnDisable()
        {
            _refreshPortraitTooltipButton.OnClicked -= HandleRefreshTooltip;
        }

        public void Refresh()
        {
            // The name line is rebuilt from scratch on each refresh, for example "Name (12)", and
            // the dead or in-building suffixes are appended after it.
            _commanderNameText.Text = $"{_facade.Commanders.GetShortName(Commander.Id)} ({Commander.Id})";

            string extraInfo = $"Role: {Commander.Ai.Role.SelectedRole}.";

            // Dead commanders show revival cost and countdown instead of region, building and army
            // info, because the two branches exclude each other.
            if (!Commander.IsAlive)
            {
                _commanderNameText.Text += " (DEAD)\n";
                extraInfo += $"\nRevival Cost: {_facade.Commanders.GetReviveCost(Commander.Id)}\n";
                extraInfo += $"Rounds until revival: {_facade.Commanders.GetRoundsUntilRevival(Commander.Id)}\n";
            }
            else
            {
                // A null selected region means the AI chose nothing for this commander. The region
                // helpers below read SelectedRegion.Id, so they are called only in the non-null
                // branch.
                if (_decisionInput.CommanderRegion.Get(Commander).SelectedRegion == null)
                {
                    extraInfo += " Is doing nothing\n";
                }
                else
                {
                    extraInfo += $" Is {GetSelectedReason(Commander)} region {GetSelectedRegionId(Commander)}\n";
                }

                if (Commander.IsStoredInBuilding())
                {
                    Entities.IMapEntity building = _facade.MapEntities.Get(Commander.StoredBuildingId);
                    // The building lookup may return null, so the line shows "<null>" instead of a
                    // name.
                    string buildingName = building?.NameKey ?? "<null>";
                    _commanderNameText.Text += $" In building {Commander.StoredBuildingId} ({buildingName})";
                }

                extraInfo += $"Army Value: {_facade.Commanders.GetArmyValue(Commander.Id)}\n";
            }

            // AI consideration lines are appended for both alive and dead commanders.
            extraInfo += GetAIConsiderationInfo();

            _extraDetailsText.Text = extraInfo;
        }

        /// <summary>
        /// Looks the decision up again and dereferences SelectedRegion, so the caller must already
        /// know that it is non-null, as Refresh does.
        /// </summary>
        string GetSelectedRegionId(ICommanderState commander)
        {
            CommanderRegionDecisionInput.Data decision = _decisionInput.CommanderRegion.Get(commander);
            return $"{decision.SelectedRegion.Id}";
        }

        /// <summary>
        /// Turns the reason into a verb phrase that Refresh follows with "region &lt;id&gt;". For
        /// example, Retreat with region 7 reads "Is Retreating to region 7". An unlisted reason
        /// gives "&lt;Unknown&gt;".
        /// </summary>
        string GetSelectedReason(ICommanderState commander)
        {
            CommanderRegionDecisionInput.Data decision = _decisionInput.CommanderRegion.Get(commander);

            if (decision.SelectedRegion != null)
            {
                switch (decision.SelectedReason)
                {
                    case SelectReason.Wander: return "Rolling thumbs in";
                    case SelectReason.Explore: return "Exploring in";
                    case SelectReason.Offend: return "Offending in";
                    case SelectReason.Recruit: return "Recruiting in";
                    case SelectReason.Defend: return "Defending in";
                    case SelectReason.Retreat: return "Retreating to";
                    case SelectReason.Mule: return "Muling to";
                    case SelectReason.Rest: return "Hunkering down in";
                    default:
                        return "<Unknown>";
                }
            }
            else
            {
                return "Rolling thumbs";
            }
        }

        /// <summary>
        /// Commander is assigned first because both HandleRefreshTooltip and Refresh read it.
        /// </summary>
        public void SetCommander(ICommanderState commander)
        {
            Commander = commander;

            _portrait.SetCommander(commander, CommanderPortraitType.Avatar);

            _troops.SetOwner(commander.Id, TroopParentType.Commander);

            HandleRefreshTooltip();

            Refresh();
        }

        void HandleRefreshTooltip()
        {
            _troopPortraitImage.SetDetails(_facade.Commanders.GetDetails(Commander.Id));
        }

        /// <summary>
        /// Adds one "Seeking and Destroying" line for each SeekAndDestroyData of the team whose
        /// CommanderId matches, so duplicate entries repeat the line. It returns an empty string
        /// when no behaviour applies.
        /// </summary>
        string GetAIConsiderationInfo()
        {
            string info = string.Empty;

            _dataRegistry.GetForTeam<SeekAndDestroyData>(Commander.TeamId).ForEach(d =>
            {
                if (d.CommanderId == Commander.Id)
                {
                    info += $"Is Seeking and Destroying.\n";
                }
            });

            if (_decisionInput.StandGuard.Get(Commander).IsGuard)
            {
                info += $"Is Standing and Guarding.\n";
            }

            return info;
        }

    }
}
