/*
 * Shows one battle-only army for editing: commander portrait, frame, faction and name texts,
 * level, essences, skills and a row of troop entries. SetupArmy fills all of it from an army
 * definition and the injected lookups, and the level of the commander's TroopSize skill decides
 * how many troop slots are usable, with the rest disabled. Every troop entry update re-validates
 * the filled entries to enable or disable the save button. Saving gathers entries with a nonzero
 * faction index and a positive size, raises OnTroopsUpdated with them, then opens the save popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Economy;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using SongsOfConquest.Common.Stats;
using SongsOfConquest.Common.Levels;

namespace SongsOfConquest.Client.BattleOnly
{
    public class ArmyCreatorArmyContainer : MonoBehaviour
    {
        [SerializeField] private Image _portraitImage;
        [SerializeField] private UIImage _frame;
        
        [SerializeField] private UITextMesh _factionAndWielderText;
        [SerializeField] private UITextMesh _armyNameText;
        [SerializeField] private UITextMesh _levelText;

        [SerializeField] private BattleOnlyEssenceContainer _essenceContainer;
        [SerializeField] private ArmyCreatorTroopEntry[] _troopEntries;

        [SerializeField] private List<BattleOnlySkillEntry> _skillEntries;
        
        [SerializeField] private UITextMesh _commandValueText;

        [SerializeField] private UIImage _portraitBackground;
        
        [SerializeField] private FactionUIController _factionUIController;
        [SerializeField] private ArmyCreatorTroopDraft _armyCreatorTroopDraft;

        [SerializeField] private UIButton _saveButton;
        [SerializeField] private ArmyCreatorSaveArmyPopup _saveArmyPopup;

        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private IBattleOnlyCommanderLookup _battleOnlyCommanderLookup;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IBacteriaLookup _bacteriaLookup;

        /// <summary>
        /// Raised through SafeInvoke with the troops filtered in SaveTroopsToCurrentArmyDefinition.
        /// </summary>
        public Action<List<TroopReference>> OnTroopsUpdated;

        /// <summary>
        /// Handlers added here are removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _saveButton.OnClicked += HandleSaveButton;
            foreach (var entry in _troopEntries)
            {
                entry.OnUpdated += HandleTroopUpdated;
            }
        }

        private void OnDestroy()
        {
            _saveButton.OnClicked -= HandleSaveButton;
            foreach (var entry in _troopEntries)
            {
                entry.OnUpdated -= HandleTroopUpdated;
            }
        }

        private void HandleTroopUpdated()
        {
            UpdateSaveButton();
        }

        /// <summary>
        /// Only entries with a positive size are passed to the validator, so empty slots do not
        /// count.
        /// </summary>
        private void UpdateSaveButton()
        {
            var troopReferences = _troopEntries
                .Where(te => te.GetTroopSize() > 0)
                .Select(te => te.GetFullTroopReference()).ToList();

            _saveButton.Interactable =
                BattlegroundsArmyValidator.IsValidTroops(troopReferences, _factionLookup);
        }

        /// <summary>
        /// Troops are handed to OnTroopsUpdated listeners before the save popup opens.
        /// </summary>
        private void HandleSaveButton()
        {
            SaveTroopsToCurrentArmyDefinition();
            _saveArmyPopup.Open();
        }

        /// <summary>
        /// The commander id is looked up twice, once for the wielder definition that supplies the
        /// portrait, faction and name, and once for the battle-only definition that supplies stats
        /// and skills.
        /// </summary>
        public void SetupArmy(BattleOnlyArmyDefinition armyDefinition)
        {
            var commanderDefinition = _wielderLookup.Get(armyDefinition.Commander);
            var battleOnlyCommanderDefinition = _battleOnlyCommanderLookup.Get(armyDefinition.Commander);

            // The sprite and its small-portrait pivot are applied in the Wait callback once the
            // portrait load finishes.
            commanderDefinition.LoadPortrait(CommanderPortraitType.Standard).
                Wait(x =>
                {
                    _portraitImage.sprite = x;
                    CommanderHUDPortrait.SetupSmallPortrait(_portraitImage, commanderDefinition.PortraitPivotOffset);
                });

            var factionIndex = commanderDefinition.FactionIndex;
            
            _factionUIController.SetFaction(factionIndex);
            _armyCreatorTroopDraft.SetupDraftingTroops(factionIndex);
            
            _essenceContainer.Setup(armyDefinition);
            
            _levelText.Text = battleOnlyCommanderDefinition.Stats.Experience.GetLevelFromExperience().ToString();

            _portraitImage.gameObject.SetActive(true);

            // Uses the same experience-derived level as the level text to choose the faction's
            // commander frame.
            var frame = _factionLookup.GetFactionVisualDefinition(factionIndex).WielderFrames.GetCommanderFrame(battleOnlyCommanderDefinition.Stats.Experience.GetLevelFromExperience());

            _frame.Sprite = frame;
            _frame.SetNativeSize();

            // With no specializations this yields null, which is passed on to GetDetails as is.
            var specializationDetails = commanderDefinition.Specializations?.Select(x => _bacteriaLookup.GetDetails(x.BacteriaType, x.DurationType, x.DurationLength, new BacteriaCasterInformation { ScalingLevel = 1 })).ToList();

            _portraitBackground.SetDetails(_wielderLookup.GetDetails(armyDefinition.Commander, true, specializationDetails));
            _factionAndWielderText.WriteText(
                $"{_localizationHandler.GetText(_factionLookup.GetBaseFactionNameKey(factionIndex))} — {_localizationHandler.GetText(commanderDefinition.NameKey)}");

            // An empty army name shows the localized untitled text wrapped in a low tag instead.
            if (armyDefinition.ArmyName.IsEmpty())
            {
                _armyNameText.Text = $"<low>{_localizationHandler.GetText("BattleOnly/UntitledArmy")}</low>";
            }
            else
            {
                _armyNameText.WriteText(armyDefinition.ArmyName);
            }
            
            //Set Skills and max Turns
            for (var i = 0; i < _skillEntries.Count; i++)
            {
                var skillEntry = _skillEntries[i];
                // Skill slots beyond the commander's skill count are hidden; the others show the
                // skills in order.
                skillEntry.gameObject.SetActive(i < battleOnlyCommanderDefinition.Skills.Count);

                if (i < battleOnlyCommanderDefinition.Skills.Count)
                {
                    skillEntry.SetSkill(battleOnlyCommanderDefinition.Skills[i], battleOnlyCommanderDefinition);
                }
            }

            // The level of the first TroopSize skill sets how many troop slots are usable, or none
            // without that skill, and is shown as the command value. Example: TroopSize level 5
            // opens slots 0 to 4 and disables the others.
            var maxTurns = 0;
            if (battleOnlyCommanderDefinition.Skills.Exists(x => x.Skill == SkillTypes.TroopSize))
            {
                maxTurns = battleOnlyCommanderDefinition.Skills.First(x => x.Skill == SkillTypes.TroopSize).Level;
            }

            _commandValueText.text = maxTurns.ToString();

            //Set Troops
            for (int i = 0; i < _troopEntries.Length; i++)
            {
                // A usable slot shows the troop at the same index if one exists with a positive
                // size, and otherwise waits as a drop target.
                if (i < maxTurns)
                {
                    if (i < armyDefinition.Troops.Count && armyDefinition.Troops[i].Size > 0)
                    {
                        _troopEntries[i].SetupTroop(armyDefinition.Troops[i], false);
                    }
                    else
                    {
                        _troopEntries[i].SetDropState();
                    }
                }
                
                if (i >= maxTurns)
                {
                    _troopEntries[i].SetDisabledState();
                }
            }
            
            // The popup is closed with no destination, then the save button is re-evaluated for
            // the newly loaded troops.
            _saveArmyPopup.Close(ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination.None);
            UpdateSaveButton();
        }

        /// <summary>
        /// Deletes the first nine troop entries and clears every drafting troop.
        /// </summary>
        public void ClearArmy()
        {
            for (int i = 0; i < 9; i++)
            {
                _troopEntries[i].DeleteTroopEntry();
            }
            
            _armyCreatorTroopDraft.ClearAllTroops();
        }

        private void SaveTroopsToCurrentArmyDefinition()
        {
            var armyDefinition = new List<TroopReference>();
            foreach (var entry in _troopEntries)
            {
                var troopReference = entry.GetFullTroopReference();
                // Entries with a zero faction index or a non-positive size are left out of the
                // saved list.
                if (troopReference.FactionIndex == 0 || troopReference.Size <= 0)
                {
                    continue;
                }
                
                armyDefinition.Add(troopReference);
            }
            
            OnTroopsUpdated.SafeInvoke(armyDefinition);
        }
    }
}
