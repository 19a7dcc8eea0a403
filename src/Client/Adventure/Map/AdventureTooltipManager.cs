/*
 * Supplies the detail objects behind adventure-map tooltips, both for mouse hover over the 3D map
 * and for gamepad tile cursors that feed a HUD panel. A mouse position is ray-cast to a tile;
 * gamepad callers pass the tile directly. Either way, GetTooltipForTilePosition picks the details
 * from map bounds, fog, the entity or commander on the tile, team ownership and partnerships, and
 * the selected commander. The mouse path, the gamepad methods and HideTileTooltip share one
 * last-tile and last-details cache, plus a gamepad tooltip handle that menu, drag, camera and
 * control-scheme events hide. Initialize must run before any tooltip is requested, because it
 * creates the scene object whose callback asks for mouse details.
 */
using DG.Tweening;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.Map;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Factions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Ruleset;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Gamestate;
using Cinemachine;
using Fog;

namespace SongsOfConquest.Client.Adventure.Map
{
    public class AdventureTooltipManager : IAdventureTooltipManager, IInitializable, IDisposable
    {
        /// <summary>
        /// Tunable layout values for the static gamepad tooltip, given in pixels of a 1920×1080
        /// reference screen.
        /// </summary>
        [System.Serializable]
        public class Settings
        {
            /// <summary>
            /// Reference-screen pixel position that ShowStaticTooltipForTile scales by the current
            /// screen size.
            /// </summary>
            [Tooltip("Based on 1920x1080 and correctly change to fit the current resolution")]
            public Vector2 staticScreenPosition = new Vector2(790, 20);
            /// <summary>
            /// Reference resolution used as the divisor when scaling staticScreenPosition to the
            /// real screen.
            /// </summary>
            public static readonly Vector2 STATIC_SCREEN_POSITION_SCALE = new Vector2(1920, 1080);
        }

        private Settings _settings;
        private IClientSettings _clientSettings;
        private IClientAdventureFacade _facade;
        private ILocalizationHandler _localizationHandler;
        private ICameraLookup _cameraLookup;
        private ICartographyConverter _converter;
        private IObjectRaycaster _objectRaycaster;
        private ITooltipManager _tooltipManager;
        private IScreen _screen;
        private IInputManager _inputManager;
        private IFactionLookup _factionLookup;
        private IArtifactLookup _artifactLookup;
        private GamepadAdventureHUDTooltip _hudTooltip;

        /// <summary>
        /// One shared, mutable instance that is cleared and refilled for plain-text results. Any
        /// details object returned earlier that is this instance changes whenever a later lookup
        /// rewrites it.
        /// </summary>
        private PlainTextDetails _tooltip = new PlainTextDetails();
        private RuntimeSceneTooltipBehavior _tooltipBehavior;
        private IFogRenderer _fogRenderer;
        private IMenuSystem _menuSystem;
        private ISelectionHandler _selectionHandler;
        /// <summary>
        /// Tile of the last lookup, used with _previousDetails to skip rebuilding details for the
        /// same tile; null after HideTileTooltip, and (-1, -1) after a mouse ray misses the map.
        /// </summary>
        private Nullable<Vector2Int> _previousPosition;
        /// <summary>
        /// Details last produced for _previousPosition. The mouse path returns it unchanged while
        /// the cursor stays on that tile.
        /// </summary>
        private IDetails _previousDetails;
        /// <summary>
        /// Handle of the tooltip forced on screen by ShowHoverTooltipForTile; every hide path
        /// passes it back to the tooltip manager.
        /// </summary>
        private ITooltipManager.Handle _gamepadTooltipHandle;
        /// <summary>
        /// Compared with the requested tile in ShowHoverTooltipForTile: a matching tile hides the
        /// tooltip instead of showing it.
        /// </summary>
        private Vector2Int _controllerPosition;
        private IDetails _controllerDetails;

        /// <summary>
        /// Layer index resolved once from the "Default" layer name and assigned to the tooltip
        /// GameObject.
        /// </summary>
        private int _defaultLayer = LayerMask.NameToLayer("Default");
        /// <summary>
        /// Gate for the mouse path only. Menu open and close events toggle it, so hovering the map
        /// behind a menu yields no details.
        /// </summary>
        private bool _showTooltip = true;

        /// <summary>
        /// Zenject builds this through constructor injection and only stores the services; no scene
        /// work happens until Initialize.
        /// </summary>
        [Inject]
        public AdventureTooltipManager(
            Settings settings,
            IClientSettings clientSettings,
            IClientAdventureFacade facade,
            ILocalizationHandler localizationHandler,
            ICameraLookup cameraLookup,
            ICartographyConverter converter,
            IObjectRaycaster objectRaycaster,
            IFogRenderer fogRenderer,
            IMenuSystem menuSystem,
            ISelectionHandler selectionHandler,
            ITooltipManager tooltipManager,
            IScreen screen,
            IInputManager inputManager,
            IFactionLookup factionLookup,
            IArtifactLookup artifactLookup,
            GamepadAdventureHUDTooltip hudTooltip)
        {
            _settings = settings;
            _clientSettings = clientSettings;
            _facade = facade;
            _localizationHandler = localizationHandler;
            _cameraLookup = cameraLookup;
            _converter = converter;
            _objectRaycaster = objectRaycaster;
            _fogRenderer = fogRenderer;
            _menuSystem = menuSystem;
            _selectionHandler = selectionHandler;
            _tooltipManager = tooltipManager;
            _screen = screen;
            _inputManager = inputManager;
            _factionLookup = factionLookup;
            _artifactLookup = artifactLookup;
            _hudTooltip = hudTooltip;
        }

        /// <summary>
        /// Wires the manager into the scene and input system. Dispose undoes each step.
        /// </summary>
        public void Initialize()
        {
            // Must come before the OnGetTooltip subscription, because it assigns _tooltipBehavior.
            CreateTooltipGameObject();
            // From here the behaviour asks GetTooltipForMousePosition for details whenever it
            // needs a mouse tooltip.
            _tooltipBehavior.OnGetTooltip += GetTooltipForMousePosition;
            _menuSystem.OnMenuOpen += RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed += RegisterMenuSystemClosed;
            _inputManager.Screen.Primary.OnDrag += HandleDrag;
            // Camera movement is only handled at Adventure input level, so camera input at other
            // levels does not reach HandleCameraMoved.
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Camera.MoveCamera, HandleCameraMoved);
            // Registers as a button poller, which ShowStaticTooltipForTile depends on when it
            // calls IsKeyHeld(this, ...) for the debug key.
            _inputManager.RegisterAsButtonPoller(this);
            _inputManager.OnControlsChanged += OnControlsChanged;
        }

        /// <summary>
        /// Unsubscribes, hides any gamepad tooltip and destroys the scene object created in
        /// Initialize.
        /// </summary>
        public void Dispose()
        {
            _inputManager.OnControlsChanged -= OnControlsChanged;
            _inputManager.Screen.Primary.OnDrag -= HandleDrag;
            _inputManager.Unregister(this);
            // Hides the forced tooltip before the behaviour that displayed it is destroyed.
            _tooltipManager.HideTooltip(_gamepadTooltipHandle);

            // Destruction and unsubscription are skipped when there is no behaviour or its
            // GameObject is already gone. The reference is cleared either way.
            if (_tooltipBehavior != null && _tooltipBehavior.gameObject != null)
            {
                _tooltipBehavior.OnGetTooltip -= GetTooltipForMousePosition;
                GameObject.Destroy(_tooltipBehavior.gameObject);
            }

            _tooltipBehavior = null;

            _menuSystem.OnMenuOpen -= RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed -= RegisterMenuSystemClosed;
        }

        /// <summary>
        /// A control-scheme switch removes the forced gamepad tooltip so it does not linger under
        /// the new input method.
        /// </summary>
        private void OnControlsChanged()
        {
            _tooltipManager.HideTooltip(_gamepadTooltipHandle);
        }

        /// <summary>
        /// Callback for the scene tooltip behaviour. It turns a screen point into tile details and
        /// reuses the cached result while the pointer stays on one tile.
        /// </summary>
        private IDetails GetTooltipForMousePosition(Vector2 mousePosition)
        {
            // While a menu is open, null means no tooltip at all, which differs from the empty
            // _tooltip returned for misses.
            if (!_showTooltip)
            {
                return null;
            }

            // The ray comes from the Cinemachine brain's camera, so it matches what is currently
            // rendered.
            Ray worldRay = _cameraLookup.GetBrainCamera().ScreenPointToRay(mousePosition);
            // A miss means the ray hit no map tile. The shared tooltip is emptied and returned
            // rather than null.
            if (!_objectRaycaster.RaycastPoint(worldRay, _converter, out Vector2Int tilePosition))
            {
                _tooltip.Title = null;
                _tooltip.TitleKey = null;
                _tooltip.Text = null;
                _tooltip.TextKey = null;
                _previousDetails = _tooltip;
                // (-1, -1) stands in for "off map". The next hit on any real tile therefore
                // differs from it and rebuilds details instead of reusing the empty miss result.
                _previousPosition = new Vector2Int(-1, -1);
                return _tooltip;
            }

            // Same tile as last time: the cached details are returned without touching the facade.
            // Moving within one tile costs no lookups.
            if (_previousPosition == tilePosition)
            {
                return _previousDetails;
            }

            _previousPosition = tilePosition;
            _previousDetails = GetTooltipForTilePosition(tilePosition);
            return _previousDetails;
        }

        /// <summary>
        /// Central decision for a tile. Checks run in order: outside map, fogged, hoverable entity,
        /// then commander; if none matches, the emptied shared tooltip is returned. The result is a
        /// specialized details object or the shared plain-text tooltip.
        /// </summary>
        private IDetails GetTooltipForTilePosition(Vector2Int tilePosition)
        {
            // Reset first so text from a previous tile never leaks into a result that sets fewer
            // fields.
            _tooltip.Title = null;
            _tooltip.TitleKey = null;
            _tooltip.Text = null;
            _tooltip.TextKey = null;

            // Off-map tiles get localized text in Text. This makes the result non-empty, so the
            // gamepad path does not turn it into ground details.
            if (!_facade.Level.IsPointWithinMapForTravel(tilePosition))
            {
                _tooltip.Text = _localizationHandler.GetText("Adventure/Tooltips/OutsideOfMapHeader");
                return _tooltip;
            }

            // Any fog value other than 255 returns the emptied tooltip, hiding what stands on the
            // tile.
            if (_fogRenderer.GetFog(tilePosition.x, tilePosition.y) != 255)
            {
                return _tooltip;
            }

            // -1 is the team id used when no local team is in control. Every lookup below then
            // runs as that id.
            int teamInControlId = _facade.Teams.LocalTeamInControl?.Id ?? -1;

            // An entity that exists but fails CanHover falls through to the commander check, as if
            // no entity were there.
            IMapEntity entity = _facade.MapEntities.GetAt(teamInControlId, tilePosition);
            if (entity != null && entity.CanHover())
            {
                IMapEntity entityAt;
                // Only city categories get special handling here. Every other category goes
                // straight to CreateMapEntityTooltipText.
                switch (entity.Category)
                {
                    case MapEntityCategory.City:
                    case MapEntityCategory.CampaignCity:
                        // A city whose owner is not partnered with the team in control is shown as
                        // hostile. Owned or partner cities break out of the switch to the generic
                        // builder.
                        if (!_facade.Teams.IsInPartnership(_facade.MapEntities.GetOwningTeamId(entity.Id), teamInControlId))
                        {
                            // Scouting level, selected commander and interaction ability only feed
                            // hostile town details when the current team is local.
                            if (_facade.Teams.IsCurrentLocal)
                            {
                                int idIfLocal = _selectionHandler.SelectedCommander?.Id ?? -1;
                                (ScoutingDetailLevel scoutingLevel, string scoutingReason) = GetScouting(entity);
                                bool currentWielderCanInteract = CanCurrentWielderInteract();
                                return _facade.MapEntities.GetHostileTownDetails(entity, scoutingLevel, scoutingReason, idIfLocal, currentWielderCanInteract);
                            }
                            // Non-local turn: no scouting, no commander (-1) and no interaction
                            // are passed.
                            return _facade.MapEntities.GetHostileTownDetails(entity, ScoutingDetailLevel.Unknown, null, -1, false);
                        }
                        break;
                }

                // Re-reads the entity at the same tile with the same team id before building the
                // generic tooltip.
                entityAt = _facade.MapEntities.GetAt(teamInControlId, tilePosition);
                (string title, string description, IDetails details) output = CreateMapEntityTooltipText(entityAt);
                // Specialized details win. Otherwise the title and localized name are copied into
                // the shared plain-text tooltip.
                if (output.details != null)
                {
                    return output.details;
                }

                // Title is the empty string that CreateMapEntityTooltipText starts with and never
                // reassigns, so the entity's localized name ends up in Text.
                _tooltip.Title = output.title;
                _tooltip.Text = output.description;
                return _tooltip;
            }
            else if (_facade.Commanders.ExistsAtPoint(teamInControlId, tilePosition))
            {
                // Commander on the tile, with no hoverable entity covering it.
                ICommanderState stateAtPoint = _facade.Commanders.GetAtPoint(teamInControlId, tilePosition);
                // Own team's commander: details only come back when the selected commander can
                // interact. Otherwise control reaches the final return of the emptied tooltip.
                if (teamInControlId == stateAtPoint.TeamId)
                {
                    // Uses the selected commander, not the one on the tile, so a stored or dead
                    // selection suppresses this tooltip.
                    if (CanCurrentWielderInteract())
                    {
                        TitleDescriptionAndInputDetails titleDescriptionAndInputDetails = new TitleDescriptionAndInputDetails();
                        titleDescriptionAndInputDetails.TitleKey = _facade.Commanders.GetDefinition(stateAtPoint).NameKey;
                        // The selected commander itself shows just its name; select and trade
                        // hints only appear for a different own commander.
                        if (stateAtPoint != _selectionHandler.SelectedCommander)
                        {
                            titleDescriptionAndInputDetails.InputKey = "Adventure/TooltipInstruction/Select";
                            titleDescriptionAndInputDetails.InputType = InputType.LeftMouseClickOrSelect;
                            titleDescriptionAndInputDetails.SecondaryInputKey = "Adventure/TooltipInstruction/Trade";
                            titleDescriptionAndInputDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            titleDescriptionAndInputDetails.ShowInputInstruction = _facade.Teams.IsCurrentLocal;
                            // A third hint for troop trading is added only in gamepad mode, bound
                            // to the north button.
                            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
                            {
                                titleDescriptionAndInputDetails.ThirdInputKey = "Adventure/TooltipInstruction/TradeTroops.Gamepad";
                                titleDescriptionAndInputDetails.ThirdInputType = new InputType(InputActions.Gamepad.AdventureNorthButton);
                            }
                        }

                        return titleDescriptionAndInputDetails;
                    }
                }
                else
                {
                    // Partner commanders show full information without scouting: skills, level,
                    // each troop's details and only equipped artifacts. The team colour falls back
                    // to white when the team lookup returns null.
                    if (_facade.Teams.IsInPartnership(teamInControlId, stateAtPoint.TeamId))
                    {
                        ITeamState team = _facade.Teams.Get(stateAtPoint.TeamId);
                        return new AdventurePartnershipCommanderDetails()
                        {
                            NameKey = _facade.Commanders.GetDefinition(stateAtPoint).NameKey,
                            Skills = stateAtPoint.Skills,
                            Troops = _facade.Troops.GetForCommander(stateAtPoint.Id)
                                .Select(t => _factionLookup.GetTroopDetails(t.Reference, -1))
                                .ToList(),
                            Artifacts = _facade.Artifacts.GetForOwner(stateAtPoint.Id)
                                .Where(a => a.IsEquipped)
                                .Select(a => _artifactLookup.GetDetails(a.Type))
                                .ToList(),
                            Level = stateAtPoint.Level,
                            TeamColor = team != null ? team.Colors.Primary : Color.white
                        };
                    }

                    // For hostile commanders, -1 is passed when nothing is selected.
                    int selectedCommanderId = _selectionHandler.SelectedCommander?.Id ?? -1;
                    ScoutingDetailLevel scoutingLevel = ScoutingDetailLevel.Unknown;
                    string scoutingReason = null;
                    // Without a local team in control, scouting stays Unknown with a null reason.
                    if (_facade.Teams.LocalTeamInControl != null)
                    {
                        (scoutingLevel, scoutingReason) = _facade.CalculateScoutingDetailLevel(stateAtPoint.Position, _facade.Teams.LocalTeamInControl);
                    }

                    // Hostile commander details are built from the commander id, the scouting
                    // result and the selected commander.
                    return _facade.Commanders.GetHostileDetails(
                        stateAtPoint.Id,
                        scoutingLevel,
                        scoutingReason,
                        selectedCommanderId);
                }
            }

            // Empty tile, or own commander with no interacting selection: the emptied shared
            // tooltip.
            return _tooltip;
        }

        /// <summary>
        /// True only when a commander is selected, is not stored inside a building, and is alive.
        /// Every interaction hint in this class hangs on this.
        /// </summary>
        private bool CanCurrentWielderInteract()
        {
            return _selectionHandler.SelectedCommander != null
                && !_selectionHandler.SelectedCommander.IsStoredInBuilding()
                && _selectionHandler.SelectedCommander.IsAlive;
        }

        /// <summary>
        /// Builds details for a map entity by category and ownership. The returned details is null
        /// only when no branch sets it, for example an owned entity in the default category not yet
        /// visited by the selection. The caller then falls back to the plain-text title and
        /// description.
        /// </summary>
        private (string title, string description, IDetails details) CreateMapEntityTooltipText(IMapEntity entity)
        {
            // Never reassigned below, so callers receive an empty title.
            string title = string.Empty;
            string description = _localizationHandler.GetText(entity.NameKey);
            IDetails details = null;
            int entityOwningTeamId = _facade.MapEntities.GetOwningTeamId(entity.Id);
            // Ownership is compared with LocalTeamInControlId here, whereas the caller used the id
            // from LocalTeamInControl.
            bool isOwnedByLocalTeam = entityOwningTeamId == _facade.Teams.LocalTeamInControlId;
            // Excludes the local team itself, so an entity is never both owned and partner-owned.
            bool isOwnedByLocalTeamsPartner = entityOwningTeamId != _facade.Teams.LocalTeamInControlId && _facade.Teams.IsInPartnership(entityOwningTeamId, _facade.Teams.LocalTeamInControlId);
            // Evaluated once, then passed down. The interactable branch in the default case may
            // clear this local copy.
            bool currentWielderCanInteract = CanCurrentWielderInteract();
            switch (entity.Category)
            {
                case MapEntityCategory.City:
                case MapEntityCategory.CampaignCity:
                    // The town details are cast to AdventureTownDetails and then adjusted by
                    // ownership.
                    AdventureTownDetails cityDetails = (AdventureTownDetails)_facade.MapEntities.GetTownDetails(entity, entityOwningTeamId);
                    if (isOwnedByLocalTeam)
                    {
                        cityDetails.ViewMode = AdventureTownDetails.TownViewMode.Owned;
                        cityDetails.InputType = InputType.LeftMouseClickOrSelect;
                        cityDetails.InputKey = "Adventure/TooltipInstruction/Select";
                        // Visit is offered only with an interacting selection; select is offered
                        // to any owner.
                        if (currentWielderCanInteract)
                        {
                            cityDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            cityDetails.SecondaryInputKey = "Adventure/TooltipInstruction/Visit";
                        }
                        // Third (build) hint requires gamepad mode, a valid build site per
                        // AdventureHotkeys, and a claimable component whose status is ClaimTarget.
                        bool isClaimable = entity.TryGetComponent(out IClaimableComponent claimableComponent) && claimableComponent.Status == MapEntityClaimState.ClaimTarget;
                        if (_inputManager.CurrentInputMode == InputMode.Gamepad && AdventureHotkeys.HasValidBuildSite(_facade, entity.Id) && isClaimable) 
                        {
                            cityDetails.ThirdInputType = new InputType(InputActions.Gamepad.AdventureNorthButton);
                            cityDetails.ThirdInputKey = "Adventure/Tooltips/BuildSiteBuildInstruction";
                        }
                        // Types and keys are swapped together so each key stays paired with its
                        // type. On gamepad, Visit with RightMouseClickOrCursorConfirm takes the
                        // primary slot.
                        InvertIfGamepad(ref cityDetails.InputType, ref cityDetails.SecondaryInputType);
                        InvertIfGamepad(ref cityDetails.InputKey, ref cityDetails.SecondaryInputKey);
                    }
                    else if (isOwnedByLocalTeamsPartner)
                    {
                        // Partner-owned cities only change view mode and get no input hints.
                        cityDetails.ViewMode = AdventureTownDetails.TownViewMode.Partner;
                    }
                    details = cityDetails;
                    break;
                // City combined with Garrisonable is matched together with Building, so such
                // entities get building details.
                case MapEntityCategory.City | MapEntityCategory.Garrisonable:
                case MapEntityCategory.Building:
                    AdventureBuildingDetails buildingDetails = new AdventureBuildingDetails();
                    buildingDetails.TitleKey = entity.NameKey;
                    // Custom name from the entity or its parent becomes the secondary title.
                    buildingDetails.SecondaryTitleKey = HasCustomName(entity);
                    buildingDetails.IsCurrentLocal = _facade.Teams.IsCurrentLocal;
                    // Pillaged buildings get the localized pillaged text as description, whoever
                    // owns them.
                    if (entity.GetIsPillaged())
                    {
                        buildingDetails.DescriptionKey = _localizationHandler.GetText("Adventure/Tooltips/PillagedBuilding");
                    }
                    // Owned branches are exclusive: repair if pillaged, else a recruitment pool
                    // with income, else a rally-point pool.
                    if (isOwnedByLocalTeam)
                    {
                        buildingDetails.InputType = InputType.LeftMouseClickOrSelect;
                        buildingDetails.InputKey = "Adventure/TooltipInstruction/Select";
                        // Repair is offered only for pillaged owned buildings with an interacting
                        // selection.
                        if (entity.GetIsPillaged() && currentWielderCanInteract)
                        {
                            buildingDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            buildingDetails.SecondaryInputKey = "Adventure/TooltipInstruction/Repair";
                        }
                        else if (currentWielderCanInteract &&
                            entity.TryGetComponent(out IRecruitmentPoolComponent recruitmentPool) &&
                            entity.TryGetComponent(out IIncomeGeneratorComponent incomeGenerator))
                        {
                            buildingDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            buildingDetails.SecondaryInputKey = "Adventure/TooltipInstruction/Visit";
                            // Current troop income is read once and matched per pool entry below.
                            TroopIncome[] incomes = incomeGenerator.GetCurrentIncome().Troops;
                            List<AdventureTownDetails.TroopAmounts> availableTroops = new List<AdventureTownDetails.TroopAmounts>();
                            // Only pool entries that also have an income entry are listed. Entries
                            // without one are skipped, even if troops are available.
                            foreach (TroopReference troopReference in recruitmentPool.AllEntries)
                            {
                                int amount = recruitmentPool.GetAvailableTroops(troopReference.FactionIndex, troopReference.UnitIndex, troopReference.UpgradeType);
                                // Matched by reference equality as defined for TroopReference; the
                                // first match is used.
                                TroopIncome troopIncome = incomes.FirstOrDefault(x => x.Reference == troopReference);
                                // Income is the matched reference's Size. The flag is true when
                                // the owner's production multiple differs from 1 by more than
                                // 0.001: 1.5 gives 0.5 and true, 1.0004 gives false.
                                if (troopIncome != null)
                                {
                                    availableTroops.Add(new AdventureTownDetails.TroopAmounts()
                                    {
                                        LocalizedName = _localizationHandler.GetText(_factionLookup.GetUnit(troopReference).NameKey),
                                        Amount = amount,
                                        Income = troopIncome.Reference.Size,
                                        IncomeMultiplierNotConsidered = math.abs(_facade.Teams.Get(entityOwningTeamId).PlayerSettings.TroopProductionMultiple - 1f) > 0.001f
                                    });
                                }
                            }
                            // Assigned even when empty, so an owned recruiting building always
                            // carries a list here.
                            buildingDetails.AvailableTroops = availableTroops;
                        }
                        else if (currentWielderCanInteract && entity.TryGetComponent(out IRallyPointRecruitmentPoolComponent rpRecruitmentPool))
                        {
                            // Rally-point pools get Visit plus an instruction description instead
                            // of a troop list.
                            buildingDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            buildingDetails.SecondaryInputKey = "Adventure/TooltipInstruction/Visit";
                            buildingDetails.DescriptionKey = "MapEntities/TroopDwellings/TooltipInstruction";
                        }
                    }
                    else if (isOwnedByLocalTeamsPartner)
                    {
                        // Partners can only visit rally points; other partner buildings get no
                        // secondary hint.
                        if (currentWielderCanInteract && entity.HasComponent<IRallyPointRecruitmentPoolComponent>())
                        {
                            buildingDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            buildingDetails.SecondaryInputKey = "Adventure/TooltipInstruction/Visit";
                        }
                    }
                    else if (!_facade.MapEntities.IsOwnedByNeutralTeam(entity.Id))
                    {
                        // Hostile, non-neutral buildings offer Interact for garrisons and Pillage
                        // otherwise, but not once pillaged. Neutral-owned buildings fall through
                        // without a secondary hint.
                        if (currentWielderCanInteract && !entity.GetIsPillaged())
                        {
                            bool isGarrison = entity.HasComponent<IGarrisonComponent>();
                            buildingDetails.SecondaryInputType = InputType.RightMouseClickOrCursorConfirm;
                            buildingDetails.SecondaryInputKey = isGarrison ? "Adventure/TooltipInstruction/Interact" : "Adventure/TooltipInstruction/Pillage";
                        }
                    }

                    // Swap on gamepad for every building branch. Where no secondary was set, the
                    // primary slot takes whatever the secondary held.
                    InvertIfGamepad(ref buildingDetails.InputType, ref buildingDetails.SecondaryInputType);
                    InvertIfGamepad(ref buildingDetails.InputKey, ref buildingDetails.SecondaryInputKey);

                    details = buildingDetails;
                    break;
                // Construction sites: an active construction wins over ownership checks, and
                // ownership only picks the instruction text.
                case MapEntityCategory.ConstructionSiteKind:
                    if (entity.GetIsConstructing())
                    {
                        // The building being constructed is cast to ushort to look up its
                        // blueprint for the name key.
                        ushort blueprintRef = (ushort)entity.GetBuildingBeingConstructed();
                        details = new MapEntityIsConstructingDetails()
                        {
                            CanSelect = isOwnedByLocalTeam,
                            ConstructingBuildingNameKey = _facade.MapEntities.GetBlueprint(blueprintRef).NameKey,
                            IsCurrentLocal = _facade.Teams.IsCurrentLocal
                        };
                    }
                    else if (isOwnedByLocalTeam)
                    {
                        // An idle owned site shows a build instruction on the primary input.
                        details = new TitleDescriptionAndInputDetails()
                        {
                            TitleKey = entity.NameKey,
                            SecondaryTitleKey = HasCustomName(entity),
                            InputType = InputType.LeftMouseClickOrSelect,
                            InputKey = "Adventure/Tooltips/BuildSiteBuildInstruction",
                            ShowInputInstruction = _facade.Teams.IsCurrentLocal
                        };
                    }
                    else if (isOwnedByLocalTeamsPartner)
                    {
                        // Partners see the site name with no instruction.
                        details = new TitleDescriptionAndInputDetails()
                        {
                            TitleKey = entity.NameKey,
                            SecondaryTitleKey = HasCustomName(entity),
                            ShowInputInstruction = false,
                        };
                    }
                    else
                    {
                        // Anyone else sees the opponent description; ShowInputInstruction still
                        // follows whether the current team is local.
                        details = new TitleDescriptionAndInputDetails()
                        {
                            TitleKey = entity.NameKey,
                            SecondaryTitleKey = HasCustomName(entity),
                            DescriptionKey = "Adventure/Tooltips/BuildSiteOpponent",
                            ShowInputInstruction = _facade.Teams.IsCurrentLocal
                        };
                    }
                    break;
                // All other categories: visited state first, then unowned pre-visit variants.
                // Owned, unvisited entities leave details null.
                default:
                    // -1 means no selection, which skips the visited branch below.
                    int currentWielderId = _selectionHandler.SelectedCommander?.Id ?? -1;
                    // "Visited" is judged for the selected commander only, not for the team.
                    if (currentWielderId != -1 && entity.DidVisit(currentWielderId))
                    {
                        // Beacons: teleport is offered only if teleportation is allowed and the
                        // selected commander's team has at least one target. Otherwise an empty
                        // key and NoInput fill the secondary.
                        if (entity.TryGetComponent(out IBeaconComponent beaconComponent))
                        {
                            bool showTeleportPoint = beaconComponent.AllowTeleportation && beaconComponent.GetTargetPositions(_selectionHandler.SelectedCommander.TeamId).Length > 0;
                            TitleDescriptionAndInputDetails beaconDetails = new TitleDescriptionAndInputDetails()
                            {
                                TitleKey = entity.NameKey,
                                ShowInputInstruction = true,
                                InputKey = "Adventure/TooltipInstruction/Select",
                                InputType = InputType.LeftMouseClickOrSelect,
                                SecondaryInputKey = showTeleportPoint ? "Adventure/TooltipInstruction/Teleport" : "",
                                SecondaryInputType = showTeleportPoint ? InputType.RightMouseClickOrCursorConfirm : InputType.NoInput
                            };
                            // Same gamepad swap as buildings, so on gamepad Teleport becomes
                            // primary when available.
                            InvertIfGamepad(ref beaconDetails.InputType, ref beaconDetails.SecondaryInputType);
                            InvertIfGamepad(ref beaconDetails.InputKey, ref beaconDetails.SecondaryInputKey);
                            details = beaconDetails;
                        }
                        else
                        {
                            // Entity-provided visited details are preferred. A generic object with
                            // the name is the fallback.
                            details = entity.GetDidVisitDetails(currentWielderId);
                            if (details == null)
                            {
                                details = new MapEntityDidVisitDetails()
                                {
                                    NameKey = entity.NameKey,
                                    IsCurrentLocal = _facade.Teams.IsCurrentLocal
                                };
                            }
                            // IsOwner is only set when the details are of the generic visited
                            // type, whether created here or returned by the entity.
                            if (details is MapEntityDidVisitDetails didVisit)
                            {
                                didVisit.IsOwner = isOwnedByLocalTeam;
                            }
                        }
                    }
                    else if (!isOwnedByLocalTeam)
                    {
                        // Used both to judge guarding and as the attacker id for town wall gates.
                        ICommanderState attackingCommander = _selectionHandler.SelectedCommander;
                        bool hasEnemyNeighbours = false;
                        if (attackingCommander != null)
                        {
                            // Guarded means some living commander of a team other than the
                            // selected commander's is a valid-elevation neighbour of the entity's
                            // position. Partner teams count too. Without a selection it stays
                            // false.
                            foreach (ICommanderState state in _facade.Commanders.All)
                            {
                                if (state.IsAlive && state.TeamId != attackingCommander.TeamId && _facade.Level.AreNeighboursWithValidElevationDifference(state.Position, entity.Position))
                                {
                                    hasEnemyNeighbours = true;
                                    break;
                                }
                            }
                        }

                        (ScoutingDetailLevel scoutingLevel, string scoutingReason) = GetScouting(entity);

                        // Magic gates show a locked description only when locked; any other status
                        // gets an empty description key.
                        if (entity.HasComponent<IMagicGateCommonComponent>())
                        {
                            IMagicGateCommonComponent magicGateComponent = entity.GetComponent<IMagicGateCommonComponent>();
                            details = new TitleDescriptionAndInputDetails()
                            {
                                TitleKey = entity.NameKey,
                                DescriptionKey = magicGateComponent.GetStatus() == MagicGateStatus.Locked ? "MapEntities/MagicGate/Locked" : "",
                                ShowInputInstruction = _facade.Teams.IsCurrentLocal
                            };
                        }
                        else if (entity.HasComponent<ITroopDwellingComponent>() && entity.HasComponent<IFactionComponent>())
                        {
                            // Dwellings need both components; the faction index is compared with
                            // the selected commander's team faction.
                            int factionIndex = entity.GetComponent<IFactionComponent>().Faction.FactionIndex;
                            // Same faction with an interacting selection gives Ambush if the
                            // dwelling is pillaged, else Interact; any other case gives Observe.
                            AdventureInteractionType interactionType = currentWielderCanInteract && _selectionHandler.SelectedCommander?.TeamFactionIndex == factionIndex ? (entity.GetComponent<ITroopDwellingComponent>().IsPillaged ? AdventureInteractionType.Ambush : AdventureInteractionType.Interact) : AdventureInteractionType.Observe;
                            details = new MapEntityPreVisitDetails()
                            {
                                NameKey = entity.NameKey,
                                IsGuarded = hasEnemyNeighbours,
                                ShowInteraction = currentWielderCanInteract,
                                InteractionType = interactionType,
                                IsCurrentLocal = _facade.Teams.IsCurrentLocal
                            };
                        }
                        else if (entity.HasComponent<ITownWallGateComponent>())
                        {
                            // Town wall gates show the parent city's hostile details, with
                            // scouting judged from the gate entity.
                            IMapEntity cityEntity = _facade.MapEntities.GetParentEntity(entity.Id);
                            (ScoutingDetailLevel cityScoutingLevel, string cityScoutingReason) = GetScouting(entity);
                            bool currentWielderCanInteractCity = CanCurrentWielderInteract();
                            // The selected commander's id is passed as the attacker, or -1 without
                            // a selection.
                            details = _facade.MapEntities.GetHostileTownDetails(cityEntity, cityScoutingLevel, cityScoutingReason, attackingCommander != null ? attackingCommander.Id : -1, currentWielderCanInteractCity);
                            ((AdventureHostileTownDetails)details).Description.NameKey = description;
                        }
                        else if (isOwnedByLocalTeamsPartner)
                        {
                            // Partner-owned entities show no interaction, flagged as
                            // partner-owned, with the battlefield occupancy state.
                            details = new MapEntityPreVisitDetails()
                            {
                                NameKey = entity.NameKey,
                                IsGuarded = hasEnemyNeighbours,
                                ShowInteraction = false,
                                InteractionType = AdventureInteractionType.Invalid,
                                BelongsToPartner = true,
                                BattlefieldIsOccupied = _facade.Teams.IsBattlefieldOccupied()
                            };
                        }
                        else
                        {
                            // Defaults to Other, then the first matching component decides.
                            AdventureInteractionType interactionType = AdventureInteractionType.Other;
                            // A disabled interactable is Invalid and also clears
                            // currentWielderCanInteract, so the entity's own pre-visit details
                            // receive false.
                            if (entity.TryGetComponent(out IInteractableComponent interactableComponent) && !interactableComponent.IsEnabled)
                            {
                                interactionType = AdventureInteractionType.Invalid;
                                // Only this local copy changes; it has no effect on anything
                                // outside this call.
                                currentWielderCanInteract = false;
                            }
                            else if (entity.HasComponent<IBeaconComponent>())
                            {
                                interactionType = AdventureInteractionType.Activate;
                            }
                            else if (entity.HasComponent<ITeleportComponent>())
                            {
                                interactionType = AdventureInteractionType.Teleport;
                            }

                            // Entity-provided pre-visit details are preferred. The generic object
                            // below uses the interaction type chosen above.
                            details = entity.GetPreVisitDetails(currentWielderId, hasEnemyNeighbours, scoutingLevel, scoutingReason, currentWielderCanInteract);
                            if (details == null)
                            {
                                details = new MapEntityPreVisitDetails()
                                {
                                    NameKey = entity.NameKey,
                                    IsGuarded = hasEnemyNeighbours,
                                    ShowInteraction = currentWielderCanInteract,
                                    InteractionType = interactionType
                                };
                            }
                        }
                    }
                    break;
            }

            // Callers read details first; title and description only matter when details is null.
            return (title, description, details);
        }

        /// <summary>
        /// Scouting for an entity, judged at its location centre when one can be calculated, else
        /// at its own position.
        /// </summary>
        private (ScoutingDetailLevel scoutingLevel, string scoutingReason) GetScouting(IMapEntity entity)
        {
            Vector2Int entityPosition = entity.Position;
            // Multi-tile locations are scouted at their computed centre rather than their anchor
            // position.
            if (entity.TryGetComponent(out ILocationComponent locationComponent) && locationComponent.TryCalculateCenterPoint(out Vector2Int pos))
            {
                entityPosition = pos;
            }

            ScoutingDetailLevel scoutingDetailLevel = ScoutingDetailLevel.Unknown;
            string scoutingReason = null;
            // Without a local team in control, the result is Unknown with a null reason.
            if (_facade.Teams.LocalTeamInControl != null)
            {
                (scoutingDetailLevel, scoutingReason) = _facade.CalculateScoutingDetailLevel(entityPosition, _facade.Teams.LocalTeamInControl);
            }

            return (scoutingDetailLevel, scoutingReason);
        }

        /// <summary>
        /// True only when a commander storage component exists and reports a stored commander; a
        /// missing component gives false.
        /// </summary>
        private bool HasStoredCommander(IMapEntity entity)
        {
            return entity.GetComponent<ICommanderStorageComponent>()?.HasStoredCommander ?? false;
        }

        /// <summary>
        /// Creates the scene object the tooltip system uses for mouse tooltips and attaches it to
        /// the Cinemachine brain so it moves with the camera rig.
        /// </summary>
        private void CreateTooltipGameObject()
        {
            GameObject tooltipObject = new GameObject("TooltipManager");
            tooltipObject.layer = _defaultLayer;
            _tooltipBehavior = tooltipObject.AddComponent<RuntimeSceneTooltipBehavior>();

            CinemachineBrain brain = _cameraLookup.GetBrain();
            // Parenting comes before the local transform values, so those values are relative to
            // the brain.
            tooltipObject.transform.SetParent(brain.transform);
            // Placed 6 units along the brain's local z axis, with unit scale and no rotation
            // relative to it.
            tooltipObject.transform.localPosition = new Vector3(0, 0, 6);
            tooltipObject.transform.localScale = Vector3.one;
            tooltipObject.transform.localRotation = Quaternion.identity;

            BoxCollider tooltipCollider = tooltipObject.AddComponent<BoxCollider>();
            // Gives the object a 5×5×1 collider in its local space.
            tooltipCollider.size = new Vector3(5, 5, 1);
        }

        /// <summary>
        /// Returns a custom name key, not a bool. The entity's own custom name wins, then its
        /// parent's.
        /// </summary>
        private string HasCustomName(IMapEntity entity)
        {
            string customNameKey = string.Empty;
            // Whatever this out call writes is kept when there is no parent.
            if (entity.TryGetCustomNameKey(out customNameKey))
            {
                return customNameKey;
            }

            // The parent lookup only runs when the entity has no custom name of its own.
            IMapEntity parentEntity = _facade.MapEntities.GetParentEntity(entity);
            if (parentEntity != null)
            {
                parentEntity.TryGetCustomNameKey(out customNameKey);
            }

            return customNameKey;
        }

        /// <summary>
        /// Opening any menu blocks mouse tooltips and removes a forced gamepad tooltip.
        /// </summary>
        private void RegisterMenuSystemOpened()
        {
            _showTooltip = false;
            _tooltipManager.HideTooltip(_gamepadTooltipHandle);
        }

        /// <summary>
        /// Only re-enables the mouse path; the gamepad tooltip stays hidden until shown again.
        /// </summary>
        private void RegisterMenuSystemClosed()
        {
            _showTooltip = true;
        }

        /// <summary>
        /// Dragging with the primary pointer removes the forced gamepad tooltip.
        /// </summary>
        private void HandleDrag()
        {
            _tooltipManager.HideTooltip(_gamepadTooltipHandle);
        }

        /// <summary>
        /// In gamepad mode the forced tooltip stays up while the camera moves; other modes hide it.
        /// </summary>
        private void HandleCameraMoved()
        {
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                _tooltipManager.HideTooltip(_gamepadTooltipHandle);
            }
        }

        /// <summary>
        /// Maps tile state to gamepad ground details. Unexplored wins over reachability: canReach
        /// true with isUnexplored true still gives Unexplored.
        /// </summary>
        private GroundGamepadDetails GetExtendedGroundTooltipFor(bool canReach, bool isUnexplored)
        {
            // Explored tiles are PathReachable when a path exists and Unreachable otherwise.
            GroundGamepadDetails.TileState desiredState = isUnexplored
                ? GroundGamepadDetails.TileState.Unexplored
                : (canReach ? GroundGamepadDetails.TileState.PathReachable : GroundGamepadDetails.TileState.Unreachable);

            return new GroundGamepadDetails(desiredState);
        }


        /// <summary>
        /// Gamepad HUD path: computes details for a tile and pushes them to the HUD tooltip,
        /// skipping work when the tile or ground output is unchanged.
        /// </summary>
        public void ShowStaticTooltipForTile(Vector2Int tilePos)
        {
            // Scales the reference position to the real screen: (790, 20) on a 2560×1440 screen
            // gives 790/1920×2560 ≈ 1053.3 and 20/1080×1440 ≈ 26.7.
            Vector2 desiredTooltipOffset = default;
            desiredTooltipOffset.x = _settings.staticScreenPosition.x / Settings.STATIC_SCREEN_POSITION_SCALE.x;
            desiredTooltipOffset.x *= _screen.Width;
            desiredTooltipOffset.y = _settings.staticScreenPosition.y / Settings.STATIC_SCREEN_POSITION_SCALE.y;
            desiredTooltipOffset.y *= _screen.Height;

            // While the debug button is held, travel costs and coordinates for the local team are
            // pushed to the HUD and cached.
            if (_inputManager.IsKeyHeld(this, InputActions.Gamepad.ShowDebugTooltips))
            {
                PlainTextDetails tooltip = new PlainTextDetails()
                {
                    Title = null,
                    TitleKey = null,
                    Text = $"Travel Cost: {_facade.Level.GetTravelCost(_facade.Teams.LocalTeamInControlId, tilePos)}\n" +
                    $"Static Travel Cost: {_facade.Level.GetStaticTravelCost(_facade.Teams.LocalTeamInControlId, tilePos)}\n" +
                    $"Coordinates: {tilePos.x}, {tilePos.y}",
                    TextKey = null,
                };

                // Caching the tile here makes the same-tile check further down return before the
                // regular details reach the HUD, so the debug text stays shown.
                _previousPosition = tilePos;
                _previousDetails = tooltip;
                _hudTooltip.SetDetails(tooltip);
            }

            // Full tile details are still computed after the debug branch.
            IDetails newTooltip = GetTooltipForTilePosition(tilePos);

            // Artifact details are marked for the gamepad tooltip entry by entry.
            if (newTooltip is ArtifactPreVisitDetails artifactTooltip)
            {
                for (int i = 0; i < artifactTooltip.Artifacts.Length; i++)
                {
                    ArtifactDetails artifactEntry = artifactTooltip.Artifacts[i];
                    artifactEntry.ShownInGamepadAdventureTooltip = true;
                    // Each entry is copied out, flagged and stored back into the array.
                    artifactTooltip.Artifacts[i] = artifactEntry;
                }
            }
            else if (newTooltip is PlainTextDetails tooltipDetails
                && string.IsNullOrEmpty(tooltipDetails.Text)
                && string.IsNullOrEmpty(tooltipDetails.TextKey)
                && string.IsNullOrEmpty(tooltipDetails.Title)
                && string.IsNullOrEmpty(tooltipDetails.TitleKey))
            {
                // An entirely empty plain-text result, such as a fogged or empty tile, is replaced
                // with ground details.
                GroundGamepadDetails previousGroundDetails = _previousDetails as GroundGamepadDetails;
                // Reachable means a shortest path exists from the selected commander to this tile
                // for the local team, or for -1 when none is in control. No selection means
                // unreachable.
                bool canReach = _selectionHandler.SelectedCommander != null && _facade.Level.TryGetShortestPathToPoints(_facade.Teams.LocalTeamInControl?.Id ?? -1, _selectionHandler.SelectedCommander.Position, new[] { tilePos }, out Vector2Int pathEnd, out PathNode[] path);
                // A fog value of 0 marks the tile as unexplored for the ground tooltip.
                bool isUnexplored = _fogRenderer.GetFog(tilePos.x, tilePos.y) == 0;

                GroundGamepadDetails groundGamepadDetails = GetExtendedGroundTooltipFor(canReach, isUnexplored);
                // Identical ground output to what is already shown returns without updating the
                // cache or HUD, even when the tile differs.
                if (previousGroundDetails != null && GroundGamepadDetails.HasSameOutput(groundGamepadDetails, previousGroundDetails))
                {
                    // No need for adjustments to the details, same output.
                    return;
                }

                newTooltip = groundGamepadDetails;
            }

            // Same tile as the cached one: nothing is pushed to the HUD.
            if (_previousPosition == tilePos)
            {
                return;
            }

            // New tile: cache and HUD are updated together so later same-tile checks match what is
            // displayed.
            _previousPosition = tilePos;
            _previousDetails = newTooltip;
            _hudTooltip.SetDetails(newTooltip);
        }

        /// <summary>
        /// Shows the regular tooltip at the tile's screen position through the scene behaviour,
        /// storing the details in the cache the mouse path reads.
        /// </summary>
        public void ShowHoverTooltipForTile(Vector2Int tilePos)
        {
            // Details are computed before branching, though the else branch discards them.
            IDetails tooltip = GetTooltipForTilePosition(tilePos);
            // Tile to world via the cartography converter, then world to screen with the brain
            // camera, for the tooltip location.
            Vector2 worldPositionToScreenPosition = _cameraLookup.GetBrainCamera().WorldToScreenPoint(_converter.PointToWorld(new Unity.Mathematics.int2(tilePos.x, tilePos.y)));
            // Any existing forced tooltip is hidden before a new one is forced, so only one handle
            // is live.
            if (_controllerPosition != tilePos)
            {
                _previousPosition = tilePos;
                _tooltipManager.HideTooltip(_gamepadTooltipHandle);
                _previousDetails = tooltip;
                _gamepadTooltipHandle = _tooltipManager.ForceDisplayTooltip(_tooltipBehavior, new TooltipLocation(worldPositionToScreenPosition));
            }
            else
            {
                // Matching _controllerPosition clears the cached details and hides the tooltip.
                _previousPosition = tilePos;
                _previousDetails = null;
                _tooltipManager.HideTooltip(_gamepadTooltipHandle);
            }
        }

        /// <summary>
        /// Clears the cache, the forced tooltip and the HUD. The next show call for any tile
        /// therefore rebuilds and displays.
        /// </summary>
        public void HideTileTooltip()
        {
            _previousPosition = null;
            _previousDetails = null;
            _tooltipManager.HideTooltip(_gamepadTooltipHandle);
            _hudTooltip.SetDetails(null);
        }

        /// <summary>
        /// Swaps the two values only in gamepad mode, so primary and secondary hints trade places.
        /// Select/Visit becomes Visit/Select.
        /// </summary>
        private void InvertIfGamepad<T>(ref T first, ref T second)
        {
            // Mouse and other modes keep the original order.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                return;
            }
            // Both values are cached before either is assigned, so the swap is complete.
            T secondCached = second;
            T firstCached = first;
            first = secondCached;
            second = firstCached;
        }
    }
}
