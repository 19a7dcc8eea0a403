/*
 * Runs the army-creator menu as a state machine: the player picks a faction, builds an army, and
 * then a battle is launched, with the path set by the network location. The constructor registers
 * each state's enter and exit handlers and builds the level list. Initialize subscribes to the
 * selectors and buttons and enters ChooseAttackerFaction, and Dispose removes those subscriptions.
 * Picking a faction loads that faction's autosaved army into the shared builder. Leaving an army
 * state stores the built army as the attacker or defender reference, and the launch states hand
 * those references and the chosen level to a scene-loader async operation.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.AsyncOperations;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Adventure.Map.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator
{
    public class ArmyCreatorManager : IInitializable, IDisposable
    {
        public static readonly Vector2Int BATTLE_SIZE = new Vector2Int(14, 9);

        /// <summary>
        /// Lowercased key built from network location, role and faction index, so each combination
        /// has its own autosave; e.g. Local, attacker, faction 2 gives
        /// "autosave_army_local_attacker_faction2". It depends on _currentFaction and _isAttacker,
        /// so those must be set before a save or load.
        /// </summary>
        public string CurrentArmySaveKey => ("autosave_army_" + _networkLocation + "_" + (_isAttacker ? "attacker" : "defender") + "_faction" + _currentFaction).ToLower();
        private IGame CurrentGame => _lavanetManager.currentGame;

        /// <summary>
        /// Local play runs attacker faction, attacker army, defender faction, defender army, then
        /// HostHotseat. Online and AI play skip the defender states and go from the attacker army
        /// straight to JoinOrHostOnlineGame or HostVSAIBattle.
        /// </summary>
        public enum State
        {
            ChooseAttackerFaction = 0,
            ChooseAttacker = 1,
            ChooseDefenderFaction = 2,
            ChooseDefender = 3,
            HostHotseat = 4,
            JoinOrHostOnlineGame = 5,
            HostVSAIBattle = 6,
            None = 7,
        }

        private StateMachine<State> _stateMachine = new StateMachine<State>();

        private Settings _settings;
        private ArmyReferenceBuilder _armyReferenceBuilder;
        private IArmySerializer _armySerializer;
        private FactionSelector.IFactionSelectorFacade _factionSelectorFacade;
        private ArmySelector.IArmySelectorFacade _armySelectorFacade;
        private NetworkLocation _networkLocation;
        private IMenuSystem _menuSystem;
        private ILavaNetManager _lavanetManager;
        private ILocalizationHandler _localizationHandler;
        private IFactionLookup _factionLookup;
        private IArmyFactory _armyFactory;
        private readonly IInternalLevelSerializer _internalLevelSerializer;
        private readonly ILocalLevelSerializer _localLevelSerializer;
        private IClientCommandProcessor _commandProcessor;

        /// <summary>
        /// Set by HandleFactionSelected before the autosave load, because CurrentArmySaveKey reads
        /// it.
        /// </summary>
        private int _currentFaction;
        /// <summary>
        /// Set on entering a faction state. It picks the save key, the army state entered after a
        /// faction pick, and the Local target of Next.
        /// </summary>
        private bool _isAttacker;

        /// <summary>
        /// Index into _levels, mirrored in the dropdown and in the "ac-level" player pref; index 0
        /// holds null, shown as "Random".
        /// </summary>
        private int _currentLevel;
        private string[] _levels;

        /// <summary>
        /// Placeholders until HandleArmySelectionExit overwrites them with the builder's result
        /// when an army state is left.
        /// </summary>
        private ArmyReference _attackerArmyReference;
        private ArmyReference _defenderArmyReference;

        [Inject]
        public ArmyCreatorManager(NetworkLocation networkLocation, Settings settings, ArmyReferenceBuilder armyReferenceBuilder, IArmySerializer armySerializer, FactionSelector.IFactionSelectorFacade factionSelectorFacade, ArmySelector.IArmySelectorFacade armySelectorFacade, IMenuSystem menuSystem, ILavaNetManager lavanetManager, ILocalizationHandler localizationHandler, IFactionLookup factionLookup, IArmyFactory armyFactory, IInternalLevelSerializer internalLevelSerializer, ILocalLevelSerializer localLevelSerializer)
        {
            _networkLocation = networkLocation;
            _settings = settings;
            _armyReferenceBuilder = armyReferenceBuilder;
            _armySerializer = armySerializer;
            _factionSelectorFacade = factionSelectorFacade;
            _armySelectorFacade = armySelectorFacade;
            _menuSystem = menuSystem;
            _lavanetManager = lavanetManager;
            this._localizationHandler = localizationHandler;
            this._factionLookup = factionLookup;
            this._armyFactory = armyFactory;
            this._internalLevelSerializer = internalLevelSerializer;
            this._localLevelSerializer = localLevelSerializer;

            // Each state gets an enter handler and an optional exit handler, with the third
            // callback left null. Both faction states share one exit and both army states share
            // one exit.
            _stateMachine.RegisterState(State.ChooseAttackerFaction, HandleChooseAttackerFactionEnter, null, HandleFactionSelectExit);
            _stateMachine.RegisterState(State.ChooseAttacker, HandleChooseAttackerEnter, null, HandleArmySelectionExit);
            _stateMachine.RegisterState(State.ChooseDefenderFaction, HandleChooseDefenderFactionEnter, null, HandleFactionSelectExit);
            _stateMachine.RegisterState(State.ChooseDefender, HandleChooseDefenderEnter, null, HandleArmySelectionExit);
            _stateMachine.RegisterState(State.HostHotseat, HandleHostHotseatEnter);
            _stateMachine.RegisterState(State.JoinOrHostOnlineGame, HandleJoinOrHostOnlineGameEnter);
            _stateMachine.RegisterState(State.HostVSAIBattle, HandleHostVSAIBattle);
            _stateMachine.RegisterState(State.None);

            // Runs in the constructor so _levels and _currentLevel are ready before any launch
            // state calls GetLevel.
            SetupLevelDropdown();
        }

        public void Initialize()
        {
            _factionSelectorFacade.OnFactionSelected += HandleFactionSelected;
            _armyReferenceBuilder.OnChanged += HandleArmyChanged;
            _settings.NextButton.OnClickedSelf += HandleNextClicked;
            _settings.BackButton.OnClickedSelf += HandleBackClicked;
            _settings.SaveButton.OnClickedSelf += HandleSaveClicked;
            _settings.RandomizeButton.OnClicked += HandleRandomizeClicked;
            _settings.ResetButton.OnClicked += HandleResetClicked;
            _armySelectorFacade.Active = false;
            _factionSelectorFacade.Active = false;
            // Both sides start with an empty nine-slot troop array.
            _attackerArmyReference = new ArmyReference { Troops = new TroopReference[9] };
            _defenderArmyReference = new ArmyReference { Troops = new TroopReference[9] };
            // The Next tooltip object must exist before HandleArmyChanged assigns its Text,
            // because the army states only toggle Next's Active flag and never give it a tooltip.
            _settings.NextButton.Tooltip = new TooltipDescription("", "");
            // Entered last, after every subscription, so the first state's handlers see a fully
            // wired menu.
            _stateMachine.ChangeState(State.ChooseAttackerFaction);
        }

        public void Dispose()
        {
            _factionSelectorFacade.OnFactionSelected -= HandleFactionSelected;
            _armyReferenceBuilder.OnChanged -= HandleArmyChanged;
            _settings.NextButton.OnClickedSelf -= HandleNextClicked;
            _settings.BackButton.OnClickedSelf -= HandleBackClicked;
            _settings.SaveButton.OnClickedSelf -= HandleSaveClicked;
            _settings.RandomizeButton.OnClicked -= HandleRandomizeClicked;
            _settings.ResetButton.OnClicked -= HandleResetClicked;
        }

        /// <summary>
        /// Saves the army before changing state, so the autosave matches what the exit handler then
        /// stores as the attacker or defender reference.
        /// </summary>
        private void HandleNextClicked(IUIButton button)
        {
            if (_stateMachine.CurrentStateType == State.ChooseAttacker || _stateMachine.CurrentStateType == State.ChooseDefender)
            {
                _armySerializer.Save(CurrentArmySaveKey, _armyReferenceBuilder.Build());
            }
            switch (_networkLocation)
            {
                case NetworkLocation.Local:
                    // Local play: after the attacker comes the defender's faction, and after the
                    // defender the hotseat battle launches.
                    _stateMachine.ChangeState(_isAttacker ? State.ChooseDefenderFaction : State.HostHotseat);
                    break;
                case NetworkLocation.Online:
                    _stateMachine.ChangeState(State.JoinOrHostOnlineGame);
                    break;
                case NetworkLocation.AI:
                    _stateMachine.ChangeState(State.HostVSAIBattle);
                    break;
            }
        }

        /// <summary>
        /// Back from ChooseAttackerFaction leaves for the main menu. The two army states go back to
        /// their own faction picker. The launch states and None ignore Back.
        /// </summary>
        private void HandleBackClicked(IUIButton button)
        {
            switch (_stateMachine.CurrentStateType)
            {
                case State.ChooseAttackerFaction:
                    {
                        _menuSystem.SceneLoader.Load(SceneType.MainMenu, new SceneLoaderOptions { UseLoadingScreen = true });
                    }
                    break;
                case State.ChooseDefenderFaction:
                    _stateMachine.ChangeState(State.ChooseAttackerFaction);
                    break;
                case State.ChooseDefender:
                    _stateMachine.ChangeState(State.ChooseDefenderFaction);
                    break;
                case State.ChooseAttacker:
                    _stateMachine.ChangeState(State.ChooseAttackerFaction);
                    break;
            }
        }

        private void HandleSaveClicked(IUIButton button)
        {
            _armySerializer.Save(CurrentArmySaveKey, _armyReferenceBuilder.Build());
        }

        private void HandleRandomizeClicked()
        {
            // Builds a random army for the current faction within the selector's treasury capacity
            // and replaces the builder's contents with it.
            _armyReferenceBuilder.Replace(_armyFactory.Create(_armySelectorFacade.TotalTreasuryCapacity, _currentFaction));
        }

        private void HandleResetClicked()
        {
            _armyReferenceBuilder.Clear();
        }

        /// <summary>
        /// Save is enabled only when the army is affordable. Next, while shown, also needs at least
        /// one troop with Size above zero. The troop scan is skipped when unaffordable, since the
        /// result would not change.
        /// </summary>
        private void HandleArmyChanged()
        {
            bool canAfford = _armySelectorFacade.CanAffordArmy();
            _settings.SaveButton.Interactable = canAfford;
            if (_settings.NextButton.Active)
            {
                bool hasTroops = false;
                if (canAfford)
                {
                    for (int i = 0; i < _armyReferenceBuilder.TroopCount; ++i)
                    {
                        if (_armyReferenceBuilder.GetTroop(i).Size > 0)
                        {
                            hasTroops = true;
                            break;
                        }
                    }
                }
                // The tooltip is rewritten only when Next's interactable state flips. For example,
                // if an interactable Next loses its last troop, this is true and the NoTroops text
                // is set.
                bool changedTooltip = _settings.NextButton.Interactable != (canAfford && hasTroops);
                _settings.NextButton.Interactable = canAfford && hasTroops;
                if (changedTooltip)
                {
                    if (!canAfford)
                    {
                        _settings.NextButton.Tooltip.Text = "ArmyCreator/Buttons/Next-Tooltip-NoGold".Localize(_localizationHandler);
                    }
                    else if (!hasTroops)
                    {
                        _settings.NextButton.Tooltip.Text = "ArmyCreator/Buttons/Next-Tooltip-NoTroops".Localize(_localizationHandler);
                    }
                    else
                    {
                        string buttonTooltipPath = "ArmyCreator/Buttons/Next-Tooltip";
                        // Only a Local attacker gets the DecideDefender wording, because only that
                        // path leads on to choosing a defender.
                        if (_stateMachine.CurrentStateType == State.ChooseAttacker && _networkLocation == NetworkLocation.Local)
                        {
                            buttonTooltipPath += "-DecideDefender";
                        }
                        _settings.NextButton.Tooltip.Text = buttonTooltipPath.Localize(_localizationHandler);
                    }
                }
            }
        }

        /// <summary>
        /// The load completes asynchronously. The state changes only inside the callback, so the
        /// army state opens with the loaded army already in the builder.
        /// </summary>
        private void HandleFactionSelected(int faction)
        {
            _currentFaction = faction;
            _armySerializer.Load(CurrentArmySaveKey).Wait((definition) =>
            {
                for(int i = 0; i < definition.Troops.Length; ++i)
                {
                    TroopReference reference = definition.Troops[i];
                    // Clamps saved indices into the current lookup ranges so an old save cannot
                    // point past them; e.g. UnitIndex 7 in a faction with 5 units becomes 4. The
                    // faction is clamped first because the unit range depends on it.
                    reference.FactionIndex = Mathf.Clamp(reference.FactionIndex, 0, _factionLookup.FactionCount - 1);
                    reference.UnitIndex = Mathf.Clamp(reference.UnitIndex, 0, _factionLookup.GetUnitCount(reference.FactionIndex) - 1);
                    definition.Troops[i] = reference;
                }
                // The loaded army is forced to the faction just picked, whatever the save held.
                definition.Faction = faction;
                _armyReferenceBuilder.Replace(definition);
                _stateMachine.ChangeState(_isAttacker ? State.ChooseAttacker : State.ChooseDefender);
            });
        }

        private void HandleChooseAttackerFactionEnter()
        {
            HideAllButtons();
            ShowButton(_settings.BackButton, true, "ArmyCreator/Buttons/BackToMainMenu".Localize(_localizationHandler), new TooltipDescription(null, "ArmyCreator/Buttons/BackToMainMenu-Tooltip".Localize(_localizationHandler)));
            _isAttacker = true;
            // Online and AI matches use the Online layout for the attacker picker, and Local uses
            // the Attacker layout.
            _factionSelectorFacade.UpdateLayout(ShouldUseOnlineLayout() ? FactionSelector.FactionSelectorLayout.Online : FactionSelector.FactionSelectorLayout.Attacker);
            _factionSelectorFacade.Active = true;
        }

        private void HandleChooseDefenderFactionEnter()
        {
            HideAllButtons();
            ShowButton(_settings.BackButton, true, "ArmyCreator/Buttons/Back".Localize(_localizationHandler), new TooltipDescription(null, "ArmyCreator/Buttons/Back-Tooltip-ReturnToAttacker".Localize(_localizationHandler)));
            _isAttacker = false;
            _factionSelectorFacade.UpdateLayout(FactionSelector.FactionSelectorLayout.Defender);
            _factionSelectorFacade.Active = true;
        }

        private void HandleFactionSelectExit()
        {
            _factionSelectorFacade.Active = false;
        }

        private void HandleChooseAttackerEnter()
        {
            // No HideAllButtons here: the Back button is reshown with its own label and tooltip,
            // and Save and Next only have Active switched on.
            ShowButton(_settings.BackButton, true, "ArmyCreator/Buttons/Back".Localize(_localizationHandler), new TooltipDescription(null, "ArmyCreator/Buttons/Back-Tooltip".Localize(_localizationHandler)));
            ShowButton(_settings.RandomizeButton, true, "ArmyCreator/Buttons/Randomize".Localize(_localizationHandler), new TooltipDescription(null, "ArmyCreator/Buttons/Randomize-Tooltip".Localize(_localizationHandler)));
            _settings.SaveButton.Active = true;
            // Must come before HandleArmyChanged, which only refreshes Next's interactable state
            // and tooltip when Next is active.
            _settings.NextButton.Active = true;
            HandleArmyChanged();
            _armySelectorFacade.UpdateLayout(ShouldUseOnlineLayout() ? ArmySelector.ArmySelectorLayout.Online : ArmySelector.ArmySelectorLayout.Attacker);
            _armySelectorFacade.Active = true;
        }

        private void HandleChooseDefenderEnter()
        {
            ShowButton(_settings.RandomizeButton, true, "ArmyCreator/Buttons/Randomize".Localize(_localizationHandler), new TooltipDescription(null, "ArmyCreator/Buttons/Randomize-Tooltip".Localize(_localizationHandler)));
            _settings.SaveButton.Active = true;
            // Next shows on the defender screen only for Local play.
            _settings.NextButton.Active = _networkLocation != NetworkLocation.Online && _networkLocation != NetworkLocation.AI;
            HandleArmyChanged();
            _armySelectorFacade.UpdateLayout(ArmySelector.ArmySelectorLayout.Defender);
            _armySelectorFacade.Active = true;
        }

        /// <summary>
        /// Which reference is written depends on CurrentStateType when the exit runs:
        /// ChooseAttacker writes the attacker army, and any other state writes the defender army.
        /// </summary>
        private void HandleArmySelectionExit()
        {
            _armySelectorFacade.Active = false;
            if (_stateMachine.CurrentStateType == State.ChooseAttacker)
            {
                _attackerArmyReference = _armyReferenceBuilder.Build();
            }
            else
            {
                _defenderArmyReference = _armyReferenceBuilder.Build();
            }
        }

        private void HandleHostHotseatEnter()
        {
            // Attacker first, defender second; bound as an array for AOHostLocalBattle.
            ArmyReference[] references = new ArmyReference[]
            {
                _attackerArmyReference,
                _defenderArmyReference,
            };
            _menuSystem.SceneLoader.StartAsyncOperation((x) =>
            {
                x.Bind<ArmyReference[]>().FromInstance(references).AsCached();
                // The level string may be null when the "Random" entry (index 0) is chosen.
                x.Bind<string>().FromInstance(GetLevel(_currentLevel));
                x.BindInterfacesAndSelfTo<AOHostLocalBattle>().AsSingle();
            });
        }

        private void HandleJoinOrHostOnlineGameEnter()
        {
            _menuSystem.SceneLoader.StartAsyncOperation((x) =>
            {
                // Only the attacker reference is bound for online play, because the defender
                // states are never visited on that path.
                x.Bind<ArmyReference>().FromInstance(_attackerArmyReference).AsCached();
                x.Bind<string>().FromInstance(GetLevel(_currentLevel));
                x.BindInterfacesAndSelfTo<AOOnlineBattle>().AsSingle();
            });
        }

        private void HandleHostVSAIBattle()
        {
            _menuSystem.SceneLoader.StartAsyncOperation((x) =>
            {
                AOHostVSAIBattle.Settings s = new AOHostVSAIBattle.Settings();
                s.AttackerArmy = _attackerArmyReference;
                s.AttackerAIMode = AiMode.Player;
                // The AI side is generated with the same treasury capacity but without a faction
                // argument, unlike Randomize.
                s.DefenderArmy = _armyFactory.Create(_armySelectorFacade.TotalTreasuryCapacity);
                s.DefenderAIMode = AiMode.AdaptiveAI_4;
                // The settings are bound only for injection into AOHostVSAIBattle.
                x.Bind<AOHostVSAIBattle.Settings>().FromInstance(s).AsSingle().WhenInjectedInto<AOHostVSAIBattle>();
                x.Bind<string>().FromInstance(GetLevel(_currentLevel));
                x.BindInterfacesAndSelfTo<AOHostVSAIBattle>().AsSingle();
            });
        }

        private bool ShouldUseOnlineLayout()
        {
            // Online and AI share the online layouts because both have a single player-built army.
            return _networkLocation == NetworkLocation.Online || _networkLocation == NetworkLocation.AI;
        }

        private void HideAllButtons()
        {
            HideButton(_settings.NextButton);
            HideButton(_settings.BackButton);
            HideButton(_settings.SaveButton);
            HideButton(_settings.RandomizeButton);
        }

        private void ShowButton(IUIButton button, bool interactable, string localizedLabel, TooltipDescription tooltip)
        {
            button.Interactable = interactable;
            button.Tooltip = tooltip;
            button.Active = true;
            button.Text = localizedLabel;
        }

        private void HideButton(IUIButton button)
        {
            // Hidden buttons are also made non-interactable, so ShowButton must set
            // interactability again when it reshows them.
            button.Interactable = false;
            button.Active = false;
        }

        private void SetupLevelDropdown()
        {
            _settings.LevelDropdown.Text = "Level";

            // Read before the list exists and range-checked after it is built. PlayerPrefs.GetInt
            // returns 0 when the key is missing, which selects "Random".
            _currentLevel = PlayerPrefs.GetInt("ac-level");
            // Stores every dropdown change immediately, so the selection survives between
            // sessions.
            _settings.LevelDropdown.OnDropdownValueChanged += () =>
            {
                _currentLevel = _settings.LevelDropdown.DropdownValue;
                PlayerPrefs.SetInt("ac-level", _currentLevel);
            };

            // The leading null entry stands for a random level, and test-profile levels of each
            // battle level type follow it in order.
            var levels = new List<string> { null };
            foreach (LevelType t in LevelTypeExtensions.GetAllBattleLevelTypes())
                levels.AddRange(_internalLevelSerializer.GetAll(t, ContentProfileType.TEST));

            _levels = levels.ToArray();
            // A stored index that no longer fits the list falls back to 0; e.g. a saved 5 with
            // three entries becomes 0.
            if (_currentLevel < 0 || _currentLevel >= _levels.Length)
                _currentLevel = 0;

            var list = _levels.Select(x => new UITextMeshDropdown.Option(x ?? "Random")).ToList();

            _settings.LevelDropdown.SetDropdownOptions(list);
            _settings.LevelDropdown.DropdownValue = _currentLevel;
        }

        private string GetLevel(int levelIndex)
        {
            // No bounds check is made here: an index outside _levels throws when a battle starts.
            // SetupLevelDropdown resets a stored pref outside the current list to 0.
            return _levels[levelIndex];
        }

        /// <summary>
        /// UI elements this manager drives: Next, Back and Save report the clicked button,
        /// Randomize and Reset report a plain click, and the dropdown holds the level choice.
        /// </summary>
        public class Settings
        {
            public IUIButton BackButton;
            public IUIButton SaveButton;
            public IUIButton NextButton;
            public IUIButton RandomizeButton;
            public IUIButton ResetButton;
            public IUITextMeshDropdown LevelDropdown;
        }
    }
}
