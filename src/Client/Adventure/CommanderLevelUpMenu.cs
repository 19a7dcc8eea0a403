/*
 * Shows a commander's level-up choice and returns the chosen skill through an Async result. Open
 * fills up to three slots from the offered list and routes Command skills to the right-hand slot
 * when the offer holds adventure skills. It fills unused slots with placeholder text, wires
 * gamepad input, then returns a new Async. Clicking a slot or confirming with the gamepad
 * completes that Async with the skill, while the background closing or gamepad Cancel completes it
 * with null. Close resets the headers, the button list, the skill list and the gamepad selection
 * so the next Open starts clean.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure
{
    public class CommanderLevelUpMenu : ICommanderLevelUpMenu, System.IDisposable
    {
        /// <summary>
        /// Scene references for the menu. Portrait and StatsInfo may be left unset, since Open
        /// checks both for null.
        /// </summary>
        [System.Serializable]
        public class Settings
        {
            public UITextMesh HeaderText;
            public UITextMesh DescriptionText;
            public UITextMesh LevelText;
            public UITextMesh WielderNameText;
            public UITextMesh WielderTitleText;
            public UIImage Portrait;

            public CommanderStatsInfo StatsInfo;

            /// <summary>
            /// Indexed in parallel with the slots: 0 is the left slot, 1 the middle and 2 the
            /// right. Open writes the right slot's header through Last().
            /// </summary>
            public UITextMesh[] SkillChoiceHeaders;
            public CommanderLevelUpSkillComponent LeftSkill;
            public CommanderLevelUpSkillComponent MiddleSkill;
            public CommanderLevelUpSkillComponent RightSkill;

            /// <summary>
            /// Only SkillGameObjects are shown when the offer holds adventure skills, and only
            /// PowerGameObjects when it holds powers.
            /// </summary>
            public GameObject[] SkillGameObjects;
            public GameObject[] PowerGameObjects;

            /// <summary>
            /// An empty value means Open plays no sound.
            /// </summary>
            public string SoundKey;

            public AdventureMenuBackground AdventureMenuBackground;

            public GameObject ReachedMaxXPContainer;
            public UITextMesh ReachedMaxXPText;
        }

        private Settings _settings;
        /// <summary>
        /// Buttons that took part in this opening, in slot order; gamepad navigation and confirm
        /// index into this list. Open only appends to it, so Close must clear it.
        /// </summary>
        private List<CommanderLevelUpSkillComponent> _skillButtons = new List<CommanderLevelUpSkillComponent>();
        /// <summary>
        /// After Open this is the caller's own list rather than a copy, so the Clear in Close
        /// empties the list that was passed in.
        /// </summary>
        private List<SkillReference> _skills = new List<SkillReference>();
        private ILocalizationHandler _localizationHandler;
        private ISoundManager _soundManager;
        private ISkillLookup _skillLookup;
        private IBacteriaLookup _bacteriaLookup;
        private IClientAdventureFacade _adventureFacade;
        /// <summary>
        /// The pending result; it is null whenever no opening is waiting for an answer.
        /// </summary>
        private Async<SkillReference?> _async;
        private IFactionLookup _factionLookup;
        private IWielderLookup _wielderLookup;
        private ITutorialManager _tutorialManager;

        // Gamepad support
        private IInputManager _inputManager;
        /// <summary>
        /// Index into _skillButtons of the gamepad highlight; null until the first navigation after
        /// an Open.
        /// </summary>
        private int? _gamepadSelectedSkill = null;

        public CommanderLevelUpMenu(
            Settings settings,
            IClientAdventureFacade adventureFacade,
            ILocalizationHandler localizationHandler,
            ISoundManager soundManager,
            ISkillLookup skillLookup,
            IBacteriaLookup bacteriaLookup,
            IInputManager inputManager,
            IFactionLookup factionLookup,
            IWielderLookup wielderLookup,
            ITutorialManager tutorialManager)
        {
            _settings = settings;
            _adventureFacade = adventureFacade;
            _localizationHandler = localizationHandler;
            _soundManager = soundManager;
            _skillLookup = skillLookup;
            _bacteriaLookup = bacteriaLookup;
            _inputManager = inputManager;

            _factionLookup = factionLookup;
            _wielderLookup = wielderLookup;
            _tutorialManager = tutorialManager;

            // These subscriptions last for the object's lifetime and are removed only in Dispose.
            _settings.AdventureMenuBackground.OnClosed += ForceClose;

            _settings.LeftSkill.OnClicked += HandleSkillSelected;
            _settings.MiddleSkill.OnClicked += HandleSkillSelected;
            _settings.RightSkill.OnClicked += HandleSkillSelected;
        }

        public void Dispose()
        {
            _settings.AdventureMenuBackground.OnClosed -= ForceClose;

            _settings.LeftSkill.OnClicked -= HandleSkillSelected;
            _settings.MiddleSkill.OnClicked -= HandleSkillSelected;
            _settings.RightSkill.OnClicked -= HandleSkillSelected;
        }

        /// <summary>
        /// Runs from the background's OnClosed event and from gamepad Cancel. When a result is
        /// pending it hides the tutorial and completes with null, meaning no skill was chosen.
        /// Close runs even when nothing is pending.
        /// </summary>
        public void ForceClose()
        {
            if (_async != null)
            {
                _tutorialManager.ShowTutorial(TutorialType.CommanderLevelUpMenu, false);
                _async.Complete(null);
                _async = null;
            }
            Close();
        }

        private void HandleSkillSelected(SkillReference skill)
        {
            ConfirmSkill(skill);
        }

        /// <summary>
        /// skills must hold at least one entry, because whether this is a powers menu is read from
        /// the first one. Each Open call replaces _async with a new Async without completing the
        /// one before it.
        /// </summary>
        public Async<SkillReference?> Open(ITeamState team, ICommanderState commander, List<SkillReference> skills)
        {
            _skills.Clear();
            _skills = skills;

            int initialPowerSkillPosition = -1;

            _settings.AdventureMenuBackground.AnimateEntry(true);

            // The whole menu is treated as a powers menu or an adventure menu based on this first
            // entry alone.
            bool containsPowers = _skillLookup.GetDefinition(_skills[0]).Variant == SkillVariant.Power;

            if(_settings.StatsInfo != null)
            {
                _settings.StatsInfo.SetInfo(commander, _adventureFacade, _factionLookup);
            }

            if (_settings.Portrait != null)
            {
                var details = _adventureFacade.Commanders.GetDetails(commander.Id, false);
                _settings.Portrait.SetDetails(details);
            }

            _settings.HeaderText.Text = _localizationHandler.GetText("Adventure/CommanderLevelUp/Header", _adventureFacade.Commanders.GetName(commander.Id));
            _settings.DescriptionText.Text = _localizationHandler.GetText("Adventure/CommanderLevelUp/Description");
            // Shows the level whose skill point is spent first. With GetLevel() at 7 and 3 unspent
            // points it shows 7 - (3 - 1) = 5. With a single unspent point it shows the current
            // level.
            int commanderLevel = commander.GetLevel() - (commander.UnspentSkillPoints - 1);
            _settings.LevelText.Text = commanderLevel.ToString();
            _settings.WielderNameText.Text = _adventureFacade.Commanders.GetName(commander.Id);
            var commanderDefinition = _adventureFacade.Commanders.GetDefinition(commander);
            _settings.WielderTitleText.Text = commanderDefinition.GetRaceAndTitle(_localizationHandler);
            // The portrait loads asynchronously, so the callback checks again for a missing
            // Portrait before it sets the sprite and its pivot.
            _wielderLookup.Get(commander.Reference).LoadPortrait(CommanderPortraitType.Large).Wait(sprite =>{
                if (_settings.Portrait == null) return;
                _settings.Portrait.Sprite = sprite;
                SetupPortraitPivot(_settings.Portrait.MonoTransform.GetComponent<Image>());
            });

            var powerSkills = new List<SkillReference>();
            // The button index moves forward for each skill but steps back for Command skills, so
            // only other skills take slots. For the list [A, Command, B], A goes to the left slot
            // (0) and B to the middle slot (1).
            int skillButtonIndex = -1;
            for (int s = 0; s < skills.Count; s++)
            {
                skillButtonIndex++;
                if (skills[s].Skill == SkillTypes.Command)   // Do not add commands to skill list. It has its own button
                {
                    powerSkills.Add(skills[s]);
                    // Records the position of the first Command skill only; later ones keep the
                    // first value.
                    initialPowerSkillPosition = initialPowerSkillPosition == -1 ? s : initialPowerSkillPosition;
                    skillButtonIndex--;
                    continue;
                }
                var skill = skills[s];
                var isPower = _skillLookup.GetDefinition(skill).Variant == SkillVariant.Power;
                int currentLevel = commander.GetLevelOfSkill(skill.Skill);
                // Slots are taken left, middle, right in order, so at most three non-Command
                // skills can be placed.
                var skillButton = GetSkillComponent(skillButtonIndex);
                skillButton.gameObject.SetActive(true);
                _skillButtons.Add(skillButton);

                string name = SkillReferenceUtility.GetLocalizationNameKey(skill).Localize(_localizationHandler);
                string level = skill.Level.ToString();
                string desc = SkillReferenceUtility.GetLocalizationDescriptionKey(skill);
                string descAppend = string.Empty;
                // The localized description is added only when its key exists; otherwise the text
                // starts with the effect lines alone.
                if (_localizationHandler.HasKey(desc))
                {
                    descAppend = desc.Localize(_localizationHandler);
                }

                if (isPower)
                {
                    // The header says improve when the offered level is above 1 and new at level
                    // 1, with separate wording for powers.
                    _settings.SkillChoiceHeaders[skillButtonIndex].Text = _localizationHandler.GetText(
                        "Adventure/CommanderLevelUp/" + (skill.Level > 1 ? "ImprovePowerSkillHeader" : "NewPowerSkillHeader"));
                }
                else
                {
                    _settings.SkillChoiceHeaders[skillButtonIndex].Text = _localizationHandler.GetText(
                        "Adventure/CommanderLevelUp/" + (skill.Level > 1 ? "ImproveSkillHeader" : "NewSkillHeader"));
                }

                // A commander without this skill (level 0) gets an empty level definition, so the
                // section for current effects below is skipped.
                ISkillLevelDefinition originalLevel = new SkillLevelDefiniton();
                if (currentLevel > 0)
                {
                    originalLevel = _skillLookup.GetDefinition(skill).GetDefinitionForLevel(currentLevel);
                }

                var newLevel = _skillLookup.GetDefinition(skill).GetDefinitionForLevel(skill.Level);
                var icon = _skillLookup.GetDefinition(skill).Icon;

                // Each effect of the offered level goes on its own line. It scales with the
                // commander's level and spell damage percent.
                foreach(var bacteria in newLevel.Bacterias)
                {
                    descAppend += "\n";
                    string value = _bacteriaLookup.GetDetails(
                        bacteria.Type,
                        bacteria.Duration.Type,
                        bacteria.Duration.Duration,
                        new BacteriaCasterInformation
                        {
                            ScalingLevel = commander.GetLevel(),
                            SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()
                        })
                        .GetBacteriaDescription(_localizationHandler, true, false);
                    // Blank lines inside an effect's description are merged into single line
                    // breaks so the entries stay compact. Windows line endings become plain line
                    // feeds.
                    value = value.Replace("\n\n", "\n");
                    value = value.Replace("\r\n", "\n");
                    descAppend += value;
                }

                // For an upgrade, a "Current:" section in the WarmStone style follows a blank line
                // and lists the effects at the commander's present level.
                if (originalLevel.Bacterias.Count > 0)
                {
                    if (!descAppend.EndsWith("\n\n") && !descAppend.EndsWith(System.Environment.NewLine + System.Environment.NewLine))
                    {
                        descAppend += "\n\n";
                    }
                    descAppend += _localizationHandler.GetText("Common/LevelUpMenu/Current").WarmStone() + ":\n".WarmStone();

                    for (int b = 0; b < originalLevel.Bacterias.Count; b++)
                    {
                        if (b > 0)
                        {
                            descAppend += "\n";
                        }
                        var bacteria = originalLevel.Bacterias[b];
                        string value = _bacteriaLookup.GetDetails(
                            bacteria.Type,
                            bacteria.Duration.Type,
                            bacteria.Duration.Duration,
                            new BacteriaCasterInformation
                            {
                                ScalingLevel = commander.GetLevel(),
                                SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()
                            })
                            .GetBacteriaDescription(_localizationHandler, true, false);
                        value = value.Replace("\n\n", "\n");
                        value = value.Replace("\r\n", "\n");
                        descAppend += value;
                    }
                }

                // Every description ends with a blank line, whether it ends in plain or platform
                // line breaks.
                if (!descAppend.EndsWith("\n\n") && !descAppend.EndsWith(System.Environment.NewLine + System.Environment.NewLine))
                {
                    descAppend += "\n\n";
                }

                skillButton.Setup(name, icon, level, descAppend, isPower, skill);
            }

            // Counts the slots filled by the loop. Command skills are left out because they use
            // the right slot.
            int skillsToDisplay = skills.Count - powerSkills.Count;
            if (!containsPowers)
            {
                // Empty slots are filled from the middle leftwards: one shown skill leaves the
                // middle slot as placeholder text, and none leaves both middle and left. In a
                // powers menu only the single-skill case fills the middle slot.
                if (skillsToDisplay == 1)
                {
                    SetSkillButtonsAsInactive(1);
                }

                if (skillsToDisplay == 0)
                {
                    SetSkillButtonsAsInactive(2);
                }
            }
            else
            {
                if (skillsToDisplay == 1)
                {
                    SetSkillButtonsAsInactive(1, true);
                }
            }

            // Right most skill - Adventure only
            if (!containsPowers)
            {
                // Only the first Command skill is offered, and it is set up as a non-power. Its
                // description is localized without the HasKey check used above.
                if (powerSkills.Count > 0)
                {
                    _settings.SkillChoiceHeaders.Last().Text = _localizationHandler.GetText("Adventure/CommanderLevelUp/UpgradeCommandHeader");
                    var skill = powerSkills[0];
                    var skillButton = _settings.RightSkill;
                    skillButton.gameObject.SetActive(true);
                    _skillButtons.Add(skillButton);

                    string name = SkillReferenceUtility.GetLocalizationNameKey(skill).Localize(_localizationHandler);
                    string level = skill.Level.ToString();
                    string desc = SkillReferenceUtility.GetLocalizationDescriptionKey(skill).Localize(_localizationHandler);

                    var icon = _skillLookup.GetDefinition(skill).Icon;
                    skillButton.Setup(name, icon, level, desc, false, skill);
                }
                else
                {
                    _settings.SkillChoiceHeaders.Last().Text = "";
                    var skillButton = _settings.RightSkill;
                    skillButton.gameObject.SetActive(true);
                    _skillButtons.Add(skillButton);
                    string name = "";
                    string level = "";
                    string desc = _localizationHandler.GetText("Adventure/CommanderLevelUp/UpgradeCommandMax");
                    
                    skillButton.SetupInactive(name, level, desc);
                }
            }

            foreach (var gameObject in _settings.SkillGameObjects)
            {
                gameObject.SetActive(!containsPowers);
            }

            foreach (var gameObject in _settings.PowerGameObjects)
            {
                gameObject.SetActive(containsPowers);
            }

            // Gamepad
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.UseItemWheel, ClickAxisCallback.Horizontal(
                    InputActions.UI.Navigate,
                    GamepadHandleUIHorizontal));
                _inputManager.AddInputCallback(InputLevel.UseItemWheel, InputActions.UI.Cancel, ForceClose);
                _inputManager.AddInputCallback(InputLevel.UseItemWheel, InputActions.UI.Confirm, GamepadConfirmSkill);

                if (_skillButtons.Count > 0)
                {
                    // A press to the left from no selection starts at 0 and clamps to 0, so the
                    // first button is highlighted.
                    GamepadHandleUIHorizontal(-1);
                }
            }

            if (!string.IsNullOrEmpty(_settings.SoundKey))
            {
                _soundManager.PostEvent(_settings.SoundKey);
            }

            // The Async is created after the slots are built. Only this instance can be completed
            // by ConfirmSkill or ForceClose until the next Open.
            _async = new Async<SkillReference?>();

            (var hasMaxXP, var limit) = _adventureFacade.Teams.CommanderLevelLimit(commander.TeamId);
            // With a limit of 10, a commander whose Level is 10 or more shows the max-level
            // notice. Teams without a limit never show it.
            var reachedMaxXP = hasMaxXP && commander.Level >= limit;
            _settings.ReachedMaxXPContainer.SetActive(reachedMaxXP);

            if(reachedMaxXP)
            {
                string name = _adventureFacade.Commanders.GetName(commander.Id);
                _settings.ReachedMaxXPText.Text = _localizationHandler.GetText("Adventure/NotificationHUD/CommanderMaxLevel", name);
            }

            return _async;
        }


        /// <summary>
        /// Maps 0, 1 and 2 to the left, middle and right slots. Any other index logs a warning and
        /// returns null.
        /// </summary>
        private CommanderLevelUpSkillComponent GetSkillComponent(int index)
        {
            switch (index)
            {
                case 0:
                    return _settings.LeftSkill;
                case 1:
                    return _settings.MiddleSkill;
                case 2:
                    return _settings.RightSkill;
                default:
                    Debug.LogWarning($"Can't use index {index}");
                    return null;
            }
        }

        /// <summary>
        /// SetNativeSize sets the rect to the sprite's size in units, and multiplying by
        /// pixelsPerUnit gives pixels again. Dividing the sprite's pixel pivot by that size gives a
        /// normalized pivot. For a 200x400 pixel sprite with its pivot at (100, 40), the rect pivot
        /// becomes (0.5, 0.1). Nothing happens when the image or its sprite is missing.
        /// </summary>
        public static void SetupPortraitPivot(Image image)
        {
            if (image == null || image.sprite == null)
            {
                return;
            }

            image.SetNativeSize();
            RectTransform rectTransform = image.rectTransform;

            Vector2 size = rectTransform.sizeDelta;
            size *= image.pixelsPerUnit;

            Vector2 pivot = image.sprite.pivot;

            Vector2 newPivot = new Vector2(pivot.x / size.x, pivot.y / size.y);
            rectTransform.pivot = newPivot;
        }

        /// <summary>
        /// Starts at the middle slot and moves left, so num 1 covers the middle slot and num 2 the
        /// middle and left slots. These placeholder slots are not added to _skillButtons, so the
        /// gamepad cannot select them.
        /// </summary>
        private void SetSkillButtonsAsInactive(int num, bool isPower = false)
        {
            int skillButtonIndex = 1;
            for (int i = 0; i < num; i++)
            {
                _settings.SkillChoiceHeaders[skillButtonIndex].Text = string.Empty;
                var skillButton = GetSkillComponent(skillButtonIndex);
                skillButton.gameObject.SetActive(true);

                string name = string.Empty;
                string level = string.Empty;
                string desc = isPower ? _localizationHandler.GetText("Adventure/CommanderLevelUp/NoMorePowers").WarmStone() : _localizationHandler.GetText("Adventure/CommanderLevelUp/NoMoreSkills").WarmStone();

                skillButton.SetupInactive(name, level, desc);
                skillButtonIndex--;
            }
        }

        private void ConfirmSkill(SkillReference skill)
        {
            _soundManager.PostEvent("Adventure_LevelUpMenuConfirm");

            // Clearing the reference stops a later ForceClose from completing the same result a
            // second time; the menu is closed before the result is completed, so a next level-up
            // opened by the completion stays open.
            var completedAsync = _async;
            _async = null;
            Close();
            completedAsync?.Complete(skill);
        }

        /// <summary>
        /// Does nothing until a navigation press has set a selection.
        /// </summary>
        private void GamepadConfirmSkill()
        {
            if (_gamepadSelectedSkill != null)
            {
                var skill = _skillButtons[_gamepadSelectedSkill.Value].Skill;
                ConfirmSkill(skill);
            }
        }

        /// <summary>
        /// A first press with no selection starts from 0 for the left and 1 for the right, and the
        /// step is then added. Pressing right first gives 1 + 1 = 2, so the third button is
        /// highlighted when three exist. The index is clamped to the buttons present, and exactly
        /// one button is marked selected.
        /// </summary>
        private void GamepadHandleUIHorizontal(int direction)
        {
            if (direction == 0)
            {
                return;
            }

            if (_gamepadSelectedSkill == null)
            {
                _gamepadSelectedSkill = Mathf.Max(direction, 0);
            }

            int skillButtonCount = _skillButtons.Count;
            int index = _gamepadSelectedSkill.Value;
            index += direction;
            index = Mathf.Clamp(index, 0, skillButtonCount - 1);

            for (int i = 0; i < skillButtonCount; i++)
            {
                _skillButtons[i].GamepadSetSelected(i == index);
            }
            _gamepadSelectedSkill = index;
        }

        /// <summary>
        /// Clears all per-opening state so the next Open can append buttons and start gamepad
        /// selection from nothing. It does not complete the pending result; ForceClose and
        /// ConfirmSkill do that.
        /// </summary>
        private void Close()
        {
            foreach (var header in _settings.SkillChoiceHeaders)
            {
                ((TMP_Text)header).text = "";
            }
            _skillButtons.Clear();
            _skills.Clear();
            _inputManager.Unregister(this);
            _settings.AdventureMenuBackground.Close();
            _gamepadSelectedSkill = null;
        }
    }
}
