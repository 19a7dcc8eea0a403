/*
 * Shows the menu where the player picks how to claim a captured map entity (occupy, raze, loot or
 * convert) and sends the matching command. Open either sends the only offered action at once and
 * returns an already completed Async, or shows the panel and returns an Async that completes when
 * Hide runs. Open records the entity and commander ids, and the setup methods, the toggle
 * handlers, SendCommand and HandleExitPressed all read them. Each toggle handler sends its command
 * and then calls Hide, which closes the panel and releases its input and selection hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Economy;
using Fennelia.Localization;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Data.Serialization.Assets;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Input.Commands;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Map.Services.Adventure;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zenject;
using Resources = System.Collections.Generic.List<SongsOfConquest.Common.Economy.Resource>;

namespace SongsOfConquest.Client.Adventure
{
    public class ClaimMenu : IClaimMenu, IInitializable, IDisposable
    {
        /// <summary>
        /// Scene references for the panel, injected through the constructor. Each action has a
        /// container that Open shows or hides, a toggle whose change listener sends the action, and
        /// description or duration texts filled by the setup methods.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public CanvasGroup ContainerCanvasGroup;
            public UIButton UIBlocker;
            public UITextMesh HeaderText;
            public UITextMesh DescriptionText;
            public UISelectionLayer SelectionLayer;
            [Header("Occupy")]
            public UITransform OccupyContainer;
            public Toggle OccupyToggle;
            public UITextMesh OccupyDurationText;
            public UITextMesh OccupyDescriptionText;
            [Header("Raze")]
            public UITransform RazeContainer;
            public Toggle RazeToggle;
            public UITextMesh RazeDescriptionText;
            public UITextMesh RazeDurationText;
            [Header("Loot")]
            public UITransform LootContainer;
            public Toggle LootToggle;
            public UITextMesh LootDescriptionText;
            [Header("Convert")]
            public UITransform ConvertContainer;
            public Toggle ConvertToggle;
            public UITextMesh ConvertDescriptionText;
            public UITextMesh ConvertDurationText;
            public UITransform ConvertToggleCheckMark;
        }

        /// <summary>
        /// Created fresh on each Open that shows the panel and completed by Hide. It stays null
        /// until then, so the constructor's Hide call has nothing to complete.
        /// </summary>
        private Settings _settings;
        private Fennelia.Utilities.Async _async;
        private ILocalizationHandler _localization;
        private IClientAdventureFacade _adventureFacade;
        private IBacteriaLookup _bacteriaLookup;
        private IInputManager _inputManager;
        private ISoundManager _soundManager;
        private IClientSettings _clientSettings;
        private IUISelectionLayerStack _selectionLayerStack;
        /// <summary>
        /// Set by Open and read by the setup methods, SendCommand and HandleExitPressed.
        /// </summary>
        private int _mapEntityId;
        private int _localCommanderId;

        [Inject]
        public ClaimMenu(Settings settings,
                         ILocalizationHandler localization,
                         IClientAdventureFacade adventureFacade,
                         IBacteriaLookup bacteriaLookup,
                         IInputManager inputManager,
                         ISoundManager soundManager,
                         IClientSettings clientSettings,
                         IUISelectionLayerStack selectionLayerStack)
        {
            _settings = settings;
            _localization = localization;
            _adventureFacade = adventureFacade;
            _bacteriaLookup = bacteriaLookup;
            _inputManager = inputManager;
            _soundManager = soundManager;
            _clientSettings = clientSettings;
            _selectionLayerStack = selectionLayerStack;
            // Starts the panel and its input blocker hidden. _async is still null here, so this
            // call completes nothing.
            Hide();
        }

        public void Initialize()
        {
            // The toggles are reset before the listeners are attached, so this reset cannot send a
            // command.
            SetAllTogglesOff();
            _settings.OccupyToggle.onValueChanged.AddListener(HandleOccupyToggled);
            _settings.RazeToggle.onValueChanged.AddListener(HandleRazeToggled);
            _settings.ConvertToggle.onValueChanged.AddListener(HandleConvertToggled);
            _settings.LootToggle.onValueChanged.AddListener(HandleLootToggled);
        }

        public void Dispose()
        {
            _settings.OccupyToggle.onValueChanged.RemoveListener(HandleOccupyToggled);
            _settings.RazeToggle.onValueChanged.RemoveListener(HandleRazeToggled);
            _settings.ConvertToggle.onValueChanged.RemoveListener(HandleConvertToggled);
            _settings.LootToggle.onValueChanged.RemoveListener(HandleLootToggled);
        }

        /// <summary>
        /// Runs on every value change, including the change to false made by SetAllTogglesOff in
        /// Open. Only a change to true sends the action. The Raze, Convert and Loot handlers below
        /// follow the same pattern.
        /// </summary>
        private void HandleOccupyToggled(bool isOn)
        {
            if (isOn)
            {
                _soundManager.PostEvent("Common_DefaultClick");
                SendCommand(ClaimMapEntityAction.Occupy);
                Hide();
            }
        }

        private void HandleRazeToggled(bool isOn)
        {
            if (isOn)
            {
                _soundManager.PostEvent("Common_DefaultClick");
                SendCommand(ClaimMapEntityAction.Raze);
                Hide();
            }
        }

        private void HandleConvertToggled(bool isOn)
        {
            if (isOn)
            {
                _soundManager.PostEvent("Common_DefaultClick");
                SendCommand(ClaimMapEntityAction.Convert);
                Hide();
            }
        }

        private void HandleLootToggled(bool isOn)
        {
            if (isOn)
            {
                _soundManager.PostEvent("Common_DefaultClick");
                SendCommand(ClaimMapEntityAction.Loot);
                Hide();
            }
        }

        private void SetAllTogglesOff()
        {
            _settings.OccupyToggle.isOn = false;
            _settings.RazeToggle.isOn = false;
            _settings.ConvertToggle.isOn = false;
            _settings.LootToggle.isOn = false;
        }

        /// <summary>
        /// Only three outcomes are possible for the caller: one action returns a completed Async
        /// with the command already sent; otherwise the panel is shown and the returned Async
        /// completes on Hide.
        /// </summary>
        public Fennelia.Utilities.Async Open(int mapEntityId, int claimingCommanderId, ClaimMapEntityAction[] claimActions)
        {
            // Returns the first toggle in the given order that is active and enabled, or null if
            // none is.
            Selectable SelectDefaultSelectable(Toggle[] toggles)
            {
                foreach (var toggle in toggles)
                {
                    if (toggle.isActiveAndEnabled) return toggle;
                }
                return null;
            }

            var localTeamId = _adventureFacade.Teams.LocalTeamInControlId;
            _localCommanderId = claimingCommanderId;
            _mapEntityId = mapEntityId;

            // With exactly one action, no choice is needed. It goes straight to SendCommand, which
            // also covers Break, an action that no toggle can send.
            if (claimActions.Length == 1)
            {
                SendCommand(claimActions[0]);
                return Fennelia.Utilities.Async.MakePrecompleted();
            }

            _soundManager.PostEvent("Adventure_EnterClaimMenu");
            // The listeners are already attached here, but the handlers ignore changes to false,
            // so clearing a toggle left on from a previous use sends nothing.
            SetAllTogglesOff();
            _inputManager.AddInputCallback(InputLevel.Management, InputActions.UI.ExitMenu, HandleExitPressed);
            _settings.ContainerCanvasGroup.gameObject.SetActive(true);
            _settings.UIBlocker.gameObject.SetActive(true);
            _async = new Fennelia.Utilities.Async();

            // These flags must be set before SetupButtonInformation, because each setup method
            // only fills a container that is active. They also decide which toggle
            // SelectDefaultSelectable can pick.
            _settings.OccupyContainer.Active = claimActions.Contains(ClaimMapEntityAction.Occupy);
            _settings.RazeContainer.Active = claimActions.Contains(ClaimMapEntityAction.Raze);
            _settings.LootContainer.Active = claimActions.Contains(ClaimMapEntityAction.Loot);
            _settings.ConvertContainer.Active = claimActions.Contains(ClaimMapEntityAction.Convert);

            SetupButtonInformation(_adventureFacade.Teams.Get(localTeamId).FactionIndex);

            // The panel starts at local x 300 and slides over 0.2 seconds to x 500 when the
            // closeup camera is enabled, or to x 0 otherwise, while fading in from alpha 0 to 1.
            var originalPosition = new Vector3(300, 50, 0);
            _settings.ContainerCanvasGroup.transform.localPosition = originalPosition;
            _settings.ContainerCanvasGroup.transform.DOLocalMoveX(_clientSettings.EnableCloseupCamera ? 500 : 0f, 0.2f);
            _settings.ContainerCanvasGroup.alpha = 0.0f;
            _settings.ContainerCanvasGroup.DOFade(1.0f, 0.2f);
            _settings.ContainerCanvasGroup.gameObject.SetActive(true);
            _settings.UIBlocker.gameObject.SetActive(true);

            // Entities of the Unique category get the town header and description, and every other
            // category gets the settlement texts.
            if (_adventureFacade.MapEntities.Get(_mapEntityId).Category == MapEntityCategory.Unique)
            {
                _settings.HeaderText.Text = _localization.GetText("Adventure/ClaimMenu/HeaderTown");
                _settings.DescriptionText.Text = _localization.GetText("Adventure/ClaimMenu/DescriptionTown");
            }
            else
            {
                _settings.HeaderText.Text = _localization.GetText("Adventure/ClaimMenu/HeaderSettlement");
                _settings.DescriptionText.Text = _localization.GetText("Adventure/ClaimMenu/DescriptionSettlement");
            }

            // In controller mode, Cancel also acts like ExitMenu, and both go through the same
            // ownership check.
            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _inputManager.AddInputCallback(InputLevel.Management, InputActions.UI.Cancel, HandleExitPressed);
            }

            // The order sets the default priority: for example, with only Raze and Loot offered,
            // Raze gets the first selection.
            _settings.SelectionLayer.DefaultSelectable = SelectDefaultSelectable(new[]
            {
                _settings.OccupyToggle,
                _settings.RazeToggle,
                _settings.ConvertToggle,
                _settings.LootToggle,
            });
            _selectionLayerStack.Push(_settings.SelectionLayer);
            return _async;
        }

        private void SetupButtonInformation(int attackerFactionIndex)
        {
            SetupOccupyContainer(attackerFactionIndex);
            SetupRazeContainer();
            SetupLootContainer();
            SetupConvertContainer();
        }

        /// <summary>
        /// Builds the occupy text from the income and bacteria rewards, which are looked up for the
        /// attacker's faction at the entity's current level.
        /// </summary>
        private void SetupOccupyContainer(int attackerFactionIndex)
        {
            var fonts = FontManifest.Load();
            // The localized "per turn" suffix is upper-cased and tinted green, then appended to
            // each resource line.
            var perTurnString = _localization.GetText("Common/PerTurn").ToUpper().Color(fonts.GetColor(FontColor.Green));

            if (_settings.OccupyContainer.Active)
            {
                // Update the description of the button.
                var entity = _adventureFacade.MapEntities.Get(_mapEntityId);
                var level = entity.GetComponent<ILevelComponent>().Level;
                var claimableComponent = entity.GetComponent<IClaimableComponent>();
                var incomeData = claimableComponent.GetIncomeReward(attackerFactionIndex, level);
                var bacteriaReward = claimableComponent.GetBacteriaReward(attackerFactionIndex, level);
                // The bacteria details are built with a fixed scaling level of 1 for the
                // description shown here.
                var bacteriaDetails = _bacteriaLookup.GetDetails(bacteriaReward.BacteriaType, bacteriaReward.DurationType, bacteriaReward.DurationLength, new BacteriaCasterInformation() { ScalingLevel = 1 });
                var bacteriaDescription = bacteriaDetails.GetBacteriaDescription(_localization, false, false);

                _settings.OccupyDescriptionText.Text = "";

                // Multiple settlements often gives the same resource type multiple times.
                // Combine these resource types into one so it doesn't show up as many different resources.
                var uniqueResources = new Dictionary<ResourceType, Resource>();
                foreach (var resource in incomeData.Resources)
                {
                    if (uniqueResources.ContainsKey(resource.Type))
                    {
                        // This adds to the Amount of the Resource object stored for that type. For
                        // example, Gold 2 and Gold 3 in the income list end up as one Gold 5
                        // entry.
                        uniqueResources[resource.Type].Amount += resource.Amount;
                    }
                    else
                    {
                        uniqueResources.Add(resource.Type, resource);
                    }
                }

                // Every line after the first starts with a newline.
                bool pastFirstLine = false;
                foreach (var pair in uniqueResources)
                {
                    if (pastFirstLine)
                    {
                        _settings.OccupyDescriptionText.Text += "\n";
                    }
                    else
                    {
                        pastFirstLine = true;
                    }

                    var resource = pair.Value;
                    _settings.OccupyDescriptionText.Text += resource.ToLocalizedString(_localization, true, true) + perTurnString;
                }

                _settings.OccupyDescriptionText.Text += "\n" + bacteriaDescription;
                // The trims drop the trailing "\n" that the line above leaves when the bacteria
                // description is empty.
                _settings.OccupyDescriptionText.Text = _settings.OccupyDescriptionText.Text.TrimEnd('\n');
                _settings.OccupyDescriptionText.Text = _settings.OccupyDescriptionText.Text.TrimEnd('\r');

                // Update the duration text.
                _settings.OccupyDurationText.Text = _localization.GetText("Bacterias/Tooltip/Duration/Once");
            }
        }

        private void SetupLootContainer()
        {
            if (_settings.LootContainer.Active)
            {
                _settings.LootDescriptionText.Text = _localization.GetText($"Adventure/ClaimMenu/LootDescription");
            }
        }

        /// <summary>
        /// A rounds-left value of -1 is replaced by the total rounds to raze, so the text always
        /// shows a count. For example, -1 with a total of 3 shows 3, and 2 left shows 2. The count
        /// is passed both to pick the plural form and as the format argument.
        /// </summary>
        private void SetupRazeContainer()
        {
            if (_settings.RazeContainer.Active)
            {
                _settings.RazeDescriptionText.Text = _localization.GetText($"Adventure/ClaimMenu/RazeDescription");

                var turnsLeft = _adventureFacade.MapEntities.GetRoundsLeftUntilRazed(_mapEntityId);
                var turns = turnsLeft == -1 ? _adventureFacade.MapEntities.GetTotalRoundsToRaze(_mapEntityId) : turnsLeft;
                _settings.RazeDurationText.Text = _localization.GetPluralText("Adventure/ClaimMenu/RazeDuration", turns, turns);
            }
        }

        /// <summary>
        /// Converting is allowed when the entity is not owned by the local team in control, when a
        /// siege change to Converting would succeed, or when the entity is already converting.
        /// </summary>
        private void SetupConvertContainer()
        {
            if (_settings.ConvertContainer.Active)
            {
                bool isLocalTeamInControl = _adventureFacade.Teams.LocalTeamInControlId == _adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId);
                var currentState = _adventureFacade.MapEntities.Get(_mapEntityId).GetComponent<IClaimableComponent>().Status;
                var canConvert = !isLocalTeamInControl || _adventureFacade.Commands.CanChangeSiege(_mapEntityId, MapEntityClaimState.Converting).success || currentState == MapEntityClaimState.Converting;

                _settings.ConvertDurationText.Active = canConvert;
                _settings.ConvertToggleCheckMark.Active = canConvert;
                // This can only switch a toggle that is already on to off. It never switches a
                // toggle on, because that would fire the handler and send the command.
                if (_settings.ConvertToggle.isOn)
                {
                    _settings.ConvertToggle.isOn = canConvert;
                }
                _settings.ConvertDescriptionText.FontColor = canConvert ? FontColor.GreenLight : FontColor.RedLight;
                _settings.ConvertToggle.interactable = canConvert;

                // When converting is not allowed, the duration text and check mark are hidden, the
                // description turns red with the no-wielder text, and the toggle is not
                // interactable.
                if (canConvert)
                {
                    _settings.ConvertDescriptionText.Text = _localization.GetText($"Adventure/ClaimMenu/ConvertDescription");

                    var turnsLeft = _adventureFacade.MapEntities.GetRoundsLeftUntilConvert(_mapEntityId);
                    var turns = turnsLeft == -1 ? _adventureFacade.MapEntities.GetTotalRoundsToConvert(_mapEntityId) : turnsLeft;
                    _settings.ConvertDurationText.Text = _localization.GetPluralText("Adventure/ClaimMenu/ConvertDuration", turns, turns);
                }
                else
                {
                    _settings.ConvertDescriptionText.Text = _localization.GetText($"Adventure/ClaimMenu/ConvertDescription/NoWielder");
                }
            }
        }

        /// <summary>
        /// Exit only closes the menu when the local team in control already owns the entity.
        /// Otherwise it plays a negative beep, and the player has to pick an action.
        /// </summary>
        private void HandleExitPressed()
        {
            if (_adventureFacade.Teams.LocalTeamInControlId == _adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId))
            {
                Hide();
            }
            else
            {
                _soundManager.PostEvent("Common_NegativeBeep");
            }
        }

        /// <summary>
        /// An entity that the local team already owns only has its siege state changed. Otherwise a
        /// siege command is sent for the claiming commander. Loot and Break ignore who owns the
        /// entity.
        /// </summary>
        void SendCommand(ClaimMapEntityAction action)
        {
            bool isLocalTeamInControl = _adventureFacade.Teams.LocalTeamInControlId == _adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId);
            switch (action)
            {
                case ClaimMapEntityAction.Occupy:
                    if (isLocalTeamInControl)
                    {
                        _adventureFacade.Commands.ChangeSiege(_mapEntityId, MapEntityClaimState.Occupying);
                    }
                    else
                    {
                        _adventureFacade.Commands.SiegeOccupy(_localCommanderId, _mapEntityId);
                    }
                    break;
                case ClaimMapEntityAction.Raze:
                    if (isLocalTeamInControl)
                    {
                        _adventureFacade.Commands.ChangeSiege(_mapEntityId, MapEntityClaimState.Razing);
                    }
                    else
                    {
                        _adventureFacade.Commands.SiegeRaze(_localCommanderId, _mapEntityId);
                    }
                    break;
                case ClaimMapEntityAction.Loot:
                    _adventureFacade.Commands.SiegeLoot(_localCommanderId, _mapEntityId);
                    break;
                case ClaimMapEntityAction.Convert:
                    if (isLocalTeamInControl)
                    {
                        _adventureFacade.Commands.ChangeSiege(_mapEntityId, MapEntityClaimState.Converting);
                    }
                    else
                    {
                        _adventureFacade.Commands.SiegeConvert(_localCommanderId, _mapEntityId);
                    }
                    break;
                case ClaimMapEntityAction.Break:
                    _adventureFacade.Commands.SetEntityIsBroken(_mapEntityId, true);
                    break;
            }
        }

        /// <summary>
        /// Safe to call when the panel is already closed: the layer is popped only if it is on the
        /// stack, and a null _async is skipped.
        /// </summary>
        public void Hide()
        {
            if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _selectionLayerStack.Pop(_settings.SelectionLayer);
            }

            // Open adds its ExitMenu and Cancel callbacks without keeping a handle to them, and
            // this call on the instance is the only release the code shows.
            _inputManager.Unregister(this);
            _settings.ContainerCanvasGroup.gameObject.SetActive(false);
            _settings.UIBlocker.gameObject.SetActive(false);
            _async?.Complete();
        }
    }
}
