/*
 * Collects troop modifier totals for one commander, turns them into on-screen summary entries, and
 * then tells the tab navigation whether the troop tab has anything to show. UpdateSummary is the
 * single entry point. It is reached from SetOwner and from the artifact-changed event, which is
 * subscribed only while the component is enabled. Each run clears the previous state and reads
 * equipped artifacts, then the commander's own bacteria and stats, into the shared _modifiers
 * dictionary. It then spawns one prefab per non-zero group. Wielder-based modifiers are first
 * merged into attack and defense groups, then recorded under their own type, using two filter
 * comparisons of different strictness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    /// <summary>
    /// Builds one text entry per filter group of each troop modifier type by summing what the
    /// commander's equipped artifacts and own stats contribute. The totals are rebuilt from
    /// scratch on every update, never patched in place.
    /// </summary>
    public class CommanderSheetTroopSummary : MonoBehaviour
    {
        //serialized properties
        [SerializeField] private CommanderSheetSummaryEntry _entryPrefab;

        /// <summary>
        /// Optional; when unassigned, the tab-state step at the end of UpdateSummary is skipped.
        /// </summary>
        [SerializeField] private CommanderSheetModifierTabNavigation _tabNavigation;

        //injected properties
        [Inject] private IFactionLookup _factionLookup;
        
        [Inject] private ILocalizationHandler _localizationHandler;

        [Inject] private IBacteriaLookup _bacteriaLookup;

        [Inject] private IClientAdventureFacade _facade;

        /// <summary>
        /// Supplies the commander whenever no owner id has been set.
        /// </summary>
        [Inject] private ISelectionHandler _selectionHandler;


        //private properties
        private int _ownerId = -1;
        
        /// <summary>
        /// Working totals keyed by modifier type, with one list entry per filter group. The first
        /// contribution to a group fixes its application type and filters; later contributions only
        /// add to Amount.
        /// </summary>
        private Dictionary<BacteriaModifierType, List<CommanderSheetModifierData>> _modifiers = new Dictionary<BacteriaModifierType, List<CommanderSheetModifierData>>();

        /// <summary>
        /// Only entries created here are tracked, so ClearSummary destroys exactly those and no
        /// other children.
        /// </summary>
        private List<CommanderSheetSummaryEntry> _entries = new List<CommanderSheetSummaryEntry>();
        
        /// <summary>
        /// Filled in Awake with every BacteriaModifierType whose name starts with troop, ignoring
        /// case; GetTroopSpecificData ignores all other types.
        /// </summary>
        private List<BacteriaModifierType> _troopBacteriaModifierTypes = new List<BacteriaModifierType>();

        private void Awake()
        {
            _troopBacteriaModifierTypes = GetEnumContaining("troop").ToList();
            // Removes any children already placed under this transform, so only entries created by
            // UpdateSummary remain; Destroy takes effect at the end of the frame.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }

        public void OnEnable()
        {
            // Removed again in OnDisable, so a disabled sheet does not rebuild on artifact
            // changes.
            _facade.Commands.OnArtifactChanged += HandleArtifactChanged;
        }

        public void OnDisable()
        {
            _facade.Commands.OnArtifactChanged -= HandleArtifactChanged;
        }

        /// <summary>
        /// Both event arguments are ignored; any artifact change triggers a full rebuild.
        /// </summary>
        private void HandleArtifactChanged(int arg1, bool arg2)
        {
            UpdateSummary();
        }

        public void SetOwner(int commanderId)
        {
            // An id of -1 means no fixed owner, and UpdateSummary then falls back to the selected
            // commander.
            _ownerId = commanderId;
            UpdateSummary();
        }

        public void UpdateSummary()
        {
            // Clearing first means every exit below leaves no stale entries or totals behind.
            ClearSummary();
            // Returning here also skips the tab update at the end, so the tab keeps its previous
            // state.
            if (_ownerId == -1 && _selectionHandler.SelectedCommander == null)
            {
                //no commander selected
                return;
            }

            // When the sheet is inactive or the current team is not local, nothing is collected
            // and _modifiers stays empty, so the tab update below can receive true.
            if (gameObject.activeInHierarchy && _facade.Teams.IsCurrentLocal)
            {
                ICommanderState commander = _ownerId != -1
                    ? _facade.Commanders.Get(_ownerId)
                    : _selectionHandler.SelectedCommander;

                // A fixed owner id that no longer resolves ends the update without touching the
                // tab.
                if (commander == null)
                {
                    return;
                }
                
                // Artifacts are read before the commander, so groups opened by artifacts keep
                // their application type when commander values later join them.
                GetDataFromArtifacts(commander.Id);
                GetDataFromCommander(commander);
                
                foreach (KeyValuePair<BacteriaModifierType, List<CommanderSheetModifierData>> modifier in _modifiers)
                {
                    // Each filter group of a type gets its own entry, showing that group's own
                    // application type and filters. For example, groups of 2 and 3 give two entries.
                    foreach (CommanderSheetModifierData data in modifier.Value)
                    {
                        int amount = data.Amount;
                        BacteriaModifierApplicationType applicationType = data.ApplicationType;
                        
                        IEnumerable<BacteriaPropagationFilter> filters = data.Filters;
                        
                        // A group whose contributions cancel to 0 gets no entry, yet its type still
                        // counts in _modifiers.Count for the tab check below.
                        if (amount == 0)
                        {
                            //empty? continue
                            continue;
                        }
                        
                        CommanderSheetSummaryEntry entry = Instantiate(_entryPrefab, transform);
                        // The tooltip text comes from the type, the summed amount, and this
                        // group's own application type and filters.
                        TooltipDescription tooltip = BacteriaModifierExtensions.GetTooltip(_localizationHandler, _factionLookup, modifier.Key, amount,
                            applicationType, filters);
                        
                        entry.SetText(tooltip.Text);
                        entry.enabled = true;
                        
                        _entries.Add(entry);
                    }
                }
            }

            if (_tabNavigation != null)
            {
                if (_tabNavigation._troopModiferContainer.blocksRaycasts)
                {
                    // Once a commander has been processed, GetDataFromCommander has added three
                    // keys, so true reaches UpdateTabNavigation only when the collection step
                    // above was skipped.
                    if (_modifiers.Count == 0)
                    {
                        _tabNavigation.UpdateTabNavigation(true);
                    }
                    else
                    {
                        _tabNavigation.UpdateTabNavigation(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only equipped artifacts count. Each modifier of their bacteria goes through the wielder
        /// conversion and then the troop grouping, so one modifier can feed several groups.
        /// </summary>
        private void GetDataFromArtifacts(int commanderId)
        {
            foreach (IArtifactState artifact in _facade.Artifacts.GetForOwner(commanderId))
            {
                if (!artifact.IsEquipped)
                {
                    //not equipped
                    continue;
                }
                    
                foreach (BacteriaReference bacteriaRef in artifact.Bacterias)
                {
                    foreach (BacteriaModifierData data in _bacteriaLookup
                        .GetInformation(bacteriaRef.BacteriaType).ModifierData)
                    {
                        TransformDataFromWielder(data);
                        GetTroopSpecificData(data);
                    }
                }
            }
        }
        
        /// <summary>
        /// Re-expresses two wielder-based types as plain troop stat groups. A
        /// TroopEssencePerTroopDestructionMod amount is added to both the attack original-value
        /// group and the attack percent group. A TroopAttackPerTroopChaosModifier amount is added
        /// to the defense original-value group. Matching uses CompareFilters. Both source type
        /// names start with Troop, so GetTroopSpecificData also records the same amount under the
        /// source type itself.
        /// </summary>
        private void TransformDataFromWielder(BacteriaModifierData data)
        {
            if (data.Type is BacteriaModifierType.TroopEssencePerTroopDestructionMod or BacteriaModifierType.TroopAttackPerTroopChaosModifier)
            {
                if (data.Type == BacteriaModifierType.TroopEssencePerTroopDestructionMod)
                {
                    //convert to troop attack
                    if (_modifiers.ContainsKey(BacteriaModifierType.TroopAttackOriginalValueModifier))
                    {
                        // Merges into the first existing group whose filters match; otherwise a
                        // new group is appended carrying this modifier's application type and
                        // filters.
                        bool found = false;
                        foreach (CommanderSheetModifierData existingData in _modifiers[BacteriaModifierType.TroopAttackOriginalValueModifier])
                        {
                            if (CompareFilters(existingData.Filters, data.Filters))
                            {
                                existingData.Amount += data.AmountToAdd;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            _modifiers[BacteriaModifierType.TroopAttackOriginalValueModifier].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                        }
                        
                    }
                    else
                    {
                        // The first contribution for this type creates its list.
                        _modifiers.Add(BacteriaModifierType.TroopAttackOriginalValueModifier, new List<CommanderSheetModifierData>());
                        _modifiers[BacteriaModifierType.TroopAttackOriginalValueModifier].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                    }
                    
                    //convert to troop attack percent
                    if (_modifiers.ContainsKey(BacteriaModifierType.TroopAttackPercentModifier))
                    {
                        bool found = false;
                        foreach (CommanderSheetModifierData existingData in _modifiers[BacteriaModifierType.TroopAttackPercentModifier])
                        {
                            if (CompareFilters(existingData.Filters, data.Filters))
                            {
                                existingData.Amount += data.AmountToAdd;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            _modifiers[BacteriaModifierType.TroopAttackPercentModifier].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                        }
                        
                    }
                    else
                    {
                        _modifiers.Add(BacteriaModifierType.TroopAttackPercentModifier, new List<CommanderSheetModifierData>());
                        _modifiers[BacteriaModifierType.TroopAttackPercentModifier].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                    }
                }

                if (data.Type == BacteriaModifierType.TroopAttackPerTroopChaosModifier)
                {
                    //convert to troop defense
                    if (_modifiers.ContainsKey(BacteriaModifierType.TroopDefenseOriginalValueModifier))
                    {
                        bool found = false;
                        foreach (CommanderSheetModifierData existingData in _modifiers[BacteriaModifierType.TroopDefenseOriginalValueModifier])
                        {
                            if (CompareFilters(existingData.Filters, data.Filters))
                            {
                                existingData.Amount += data.AmountToAdd;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            _modifiers[BacteriaModifierType.TroopDefenseOriginalValueModifier].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                        }
                        
                    }
                    else
                    {
                        _modifiers.Add(BacteriaModifierType.TroopDefenseOriginalValueModifier, new List<CommanderSheetModifierData>());
                        _modifiers[BacteriaModifierType.TroopDefenseOriginalValueModifier].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                    }
                }
            }
        }

        /// <summary>
        /// Reports a match when both sets are null or empty, or when any pair across the two sets
        /// shares both Status and FilterType; it is an overlap test, not set equality. For example,
        /// sets {A, B} and {B, C} match through B. A null set never matches a non-empty one.
        /// </summary>
        private bool CompareFilters(IEnumerable<BacteriaPropagationFilter> filter1, IEnumerable<BacteriaPropagationFilter> filter2)
        {
            if ((filter1 == null || !filter1.Any()) && (filter2 == null || !filter2.Any()))
            {
                //no filters
                return true;
            }

            if (filter1 == null || !filter1.Any() || filter2 == null || !filter2.Any())
            {
                //only one filter given
                return false;
            }

            foreach (BacteriaPropagationFilter filter in filter1)
            {
                foreach (BacteriaPropagationFilter data in filter2)
                {
                    if (filter.Status == data.Status
                        && filter.FilterType == data.FilterType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Looser than CompareFilters: only Status is compared, and an empty or null set matches
        /// only another empty or null set, so unfiltered modifiers share one group.
        /// </summary>
        private bool CompareFiltersByStatus(IEnumerable<BacteriaPropagationFilter> filter1, IEnumerable<BacteriaPropagationFilter> filter2)
        {
            if (filter1 == null || filter1.Count() <= 0)
            {
                //no filters
                return filter2 == null || filter2.Count() <= 0;
            }

            if (filter2 == null || filter2.Count() <= 0)
            {
                //only one filter given
                return false;
            }

            // For example, a set with statuses s1 and s2 matches a set holding only s2, whatever
            // their filter types.
            foreach (BacteriaPropagationFilter filter in filter1)
            {
                foreach (BacteriaPropagationFilter data in filter2)
                {
                    if (filter.Status == data.Status)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the amount to the first group of the same type whose filters match by Status, or
        /// opens a new group. Unfiltered amounts of one type collapse into a single group; for
        /// example, unfiltered +2 and +3 give one group of 5.
        /// </summary>
        private void GetTroopSpecificData(BacteriaModifierData data)
        {
            if (!_troopBacteriaModifierTypes.Contains(data.Type))
            {
                //not a troop type
                return;
            }
            
            if (_modifiers.ContainsKey(data.Type))
            {
                bool found = false;
                foreach (CommanderSheetModifierData existingData in _modifiers[data.Type])
                {
                    if (CompareFiltersByStatus(existingData.Filters, data.Filters))
                    {
                        existingData.Amount += data.AmountToAdd;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    //create new data
                    _modifiers[data.Type].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
                }
            }
            else
            {
                _modifiers.Add(data.Type, new List<CommanderSheetModifierData>());
                _modifiers[data.Type].Add(new CommanderSheetModifierData(data.ApplicationType, data.AmountToAdd, data.Filters));
            }
        }
        
        /// <summary>
        /// Runs after GetDataFromArtifacts on the same _modifiers, so commander bacteria add to
        /// groups already opened by artifacts.
        /// </summary>
        private void GetDataFromCommander(ICommanderState commander)
        {
            foreach (BacteriaReference bacteriaRef in commander.Bacterias)
            {
                foreach (BacteriaModifierData data in _bacteriaLookup
                    .GetInformation(bacteriaRef.BacteriaType).ModifierData)
                {
                    TransformDataFromWielder(data);
                    GetTroopSpecificData(data);
                }
            }

            // The base offense joins the unfiltered attack group, because CompareFilters against
            // null matches only null or empty filters. Otherwise a new Addition group with null
            // filters is appended. For example, an unfiltered artifact +2 and offense 5 give one
            // group of 7.
            if (_modifiers.ContainsKey(BacteriaModifierType.TroopAttackOriginalValueModifier))
            {
                bool found = false;
                foreach (CommanderSheetModifierData existingData in _modifiers[BacteriaModifierType.TroopAttackOriginalValueModifier])
                {
                    if (CompareFilters(existingData.Filters, null))
                    {
                        existingData.Amount += commander.Stats.Offense.OriginalValue;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    _modifiers[BacteriaModifierType.TroopAttackOriginalValueModifier].Add(new CommanderSheetModifierData(BacteriaModifierApplicationType.Addition, commander.Stats.Offense.OriginalValue, null));
                }
                
            }
            else
            {
                _modifiers.Add(BacteriaModifierType.TroopAttackOriginalValueModifier, new List<CommanderSheetModifierData>());
                _modifiers[BacteriaModifierType.TroopAttackOriginalValueModifier].Add(new CommanderSheetModifierData(BacteriaModifierApplicationType.Addition, commander.Stats.Offense.OriginalValue, null));
            }
            
            // The attack percent group takes the same offense original value, merged in the same
            // way.
            if (_modifiers.ContainsKey(BacteriaModifierType.TroopAttackPercentModifier))
            {
                bool found = false;
                foreach (CommanderSheetModifierData existingData in _modifiers[BacteriaModifierType.TroopAttackPercentModifier])
                {
                    if (CompareFilters(existingData.Filters, null))
                    {
                        existingData.Amount += commander.Stats.Offense.OriginalValue;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    _modifiers[BacteriaModifierType.TroopAttackPercentModifier].Add(new CommanderSheetModifierData(BacteriaModifierApplicationType.Addition, commander.Stats.Offense.OriginalValue, null));
                }
                
            }
            else
            {
                _modifiers.Add(BacteriaModifierType.TroopAttackPercentModifier, new List<CommanderSheetModifierData>());
                _modifiers[BacteriaModifierType.TroopAttackPercentModifier].Add(new CommanderSheetModifierData(BacteriaModifierApplicationType.Addition, commander.Stats.Offense.OriginalValue, null));
            }

            // Base defense goes into the unfiltered defense group. After these three steps all
            // three types always have a key, even when their values are 0; UpdateSummary then
            // skips those zero groups.
            if (_modifiers.ContainsKey(BacteriaModifierType.TroopDefenseOriginalValueModifier))
            {
                bool found = false;
                foreach (CommanderSheetModifierData existingData in _modifiers[BacteriaModifierType.TroopDefenseOriginalValueModifier])
                {
                    if (CompareFilters(existingData.Filters, null))
                    {
                        existingData.Amount += commander.Stats.Defense.OriginalValue;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    _modifiers[BacteriaModifierType.TroopDefenseOriginalValueModifier].Add(new CommanderSheetModifierData(BacteriaModifierApplicationType.Addition, commander.Stats.Defense.OriginalValue, null));
                }
                
            }
            else
            {
                _modifiers.Add(BacteriaModifierType.TroopDefenseOriginalValueModifier, new List<CommanderSheetModifierData>());
                _modifiers[BacteriaModifierType.TroopDefenseOriginalValueModifier].Add(new CommanderSheetModifierData(BacteriaModifierApplicationType.Addition, commander.Stats.Defense.OriginalValue, null));
            }
            
        }
        
        private IEnumerable<BacteriaModifierType> GetEnumContaining(string partOfEnum)
        {
            // Matches on the enum member name by prefix, ignoring case; a name with troop anywhere
            // other than the start is left out.
            return Enum.GetValues(typeof(BacteriaModifierType)) .Cast<BacteriaModifierType>().Where(x => Enum.GetName(typeof(BacteriaModifierType), x).StartsWith(partOfEnum, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The destroyed entries vanish at the end of the frame, while _entries is emptied at once
        /// so a later call does not destroy them again.
        /// </summary>
        public void ClearSummary()
        {
            _modifiers.Clear();
            foreach (CommanderSheetSummaryEntry entry in _entries)
            {
                Destroy(entry.gameObject);
            }

            _entries.Clear();
        }
    }
}
