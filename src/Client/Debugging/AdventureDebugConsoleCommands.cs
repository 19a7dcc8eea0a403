/*
 * Exposes in-game console commands for debugging the adventure map. Most commands build a request
 * object and hand it to the server's command pipeline. Some go through
 * _game.server.Commands.ProcessServerRequest; others resolve an ICommandProcessor from the server
 * context and call SendRequest. A smaller group changes only local client state: fog, camera, HUD,
 * atmosphere, cartography settings and music. Targets come either from explicit ids or from the
 * current selection in the selection handler. Overloads without an id fall back to the team under
 * local control or to the selected commander or map entity. Every request is built at the moment
 * the command runs, and no state is kept between commands apart from the injected services and a
 * few static flags.
 */
using Bitwave.RecordSupport;
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using Fennelia.Cartography.Rendering;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Sound;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using QFSW.QC;
using SongsOfConquest.Client.AtmosphereNS;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Battle.Constants;
using SongsOfConquest.Common.Entities.Adventure;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Map;
using SongsOfConquest.Server.Network.Session;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.TileEffects;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Battle;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
	/// <summary>
	/// The prefix attribute puts adv- in front of the name of each console command from this class,
	/// and each CommandDescription is the help text shown for it. Overloads that share a name
	/// differ in argument count: AddGold with one number targets the local team, while AddGold with
	/// two numbers takes a team id first.
	/// </summary>
	[CommandPrefix("adv-")]
	public class AdventureDebugConsoleCommands : MonoBehaviour
	{
		/// <summary>
		/// Zenject fills these fields at injection, and every command assumes they are already set
		/// when it runs. Several commands ignore some of these fields and instead resolve services
		/// from _game.client.Context or _game.server.Context at call time.
		/// </summary>
		[Inject] private IGame _game;
		[Inject] private IClientAdventureFacade _adventureFacade;
		[Inject] private IFactionLookup _factionLookup;
		[Inject] private IFogManager _fogManager;
		[Inject] private IAdventureHUDStateHandlerDebugger _hudStateHandler;
		[Inject] private ICartographyManifest _cartographyManifest;
		[Inject] private ICartographyConverter _cartographyConverter;
		[Inject] private ISceneDebuggerWindowManager _sceneDebuggerWindowManager;
		[Inject] private ISelectionHandler _selectionHandler;
		/// <summary>
		/// Optional injection, so this field stays null when no atmosphere adapter is bound. The
		/// weather setters below use ?. and do nothing in that case.
		/// </summary>
		[Inject(Optional = true)] private IAtmosphereAdapter _atmosphereAdapter;
		[Inject] private IRandomEventsManager _randomEventsManager;
		[Inject] private ITutorialManager _tutorialManager;
		[Inject] private IClientCommandProcessor _clientCommandProcessor;
		[Inject] private IMenuSystem _menuSystem;
		[Inject] private NetworkLocation _networkLocation;
		[Inject] private IMenuSystemManager _menuSystemManager;
		[Inject] private ICommandWaiter _commandWaiter;
		[Inject] private IMusicManager _musicManager;
		[Inject] private ISoundManager _soundManager;
		[Inject] private AdventureCameraController _cameraController;
		[Inject] private IPlatformNameManager _platformNameManager;
		[Inject] private ICameraDebugController _cameraDebugController;

		/// <summary>
		/// Forwards to the team overload with the id of the team under local control, so the
		/// default of 2500 goes to whoever is playing on this client.
		/// </summary>
		[CommandDescription("Adds an amount of gold to the current team.")]
		void AddGold(int amountToAdd = 2500)
		{
			AddGold(_adventureFacade.Teams.LocalTeamInControlId, amountToAdd);
		}

		[CommandDescription("Adds an amount of gold to the specified team.")]
		void AddGold(int teamId, int amountToAdd)
		{
			// Sends a resource gain with origin GameAction. The resource commands below build this
			// same request shape and change only the ResourceType.
			_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
				teamId,
				ResourceType.Gold,
				amountToAdd,
				ResourceOrigin.GameAction));
		}
		
		[CommandDescription("Adds an amount of stone to the current team.")]
		void AddStone(int amountToAdd = 20)
		{
			AddStone(_adventureFacade.Teams.LocalTeamInControlId, amountToAdd);
		}
		
		[CommandDescription("Adds an amount of stone to the specified team.")]
		void AddStone(int teamId, int amountToAdd)
		{
			_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
				teamId,
				ResourceType.Stone,
				amountToAdd,
				ResourceOrigin.GameAction));
		}

		[CommandDescription("Adds an amount of wood to the current team.")]
		void AddWood(int amountToAdd = 20)
		{
			AddWood(_adventureFacade.Teams.LocalTeamInControlId, amountToAdd);
		}

		[CommandDescription("Adds an amount of wood to the specified team.")]
		void AddWood(int teamId, int amountToAdd)
		{
			_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
				teamId,
				ResourceType.Wood,
				amountToAdd,
				ResourceOrigin.GameAction));
		}
		
		[CommandDescription("Adds an amount of ancient amber to the current team.")]
		void AddAncientAmber(int amountToAdd = 20)
		{
			AddAncientAmber(_adventureFacade.Teams.LocalTeamInControlId, amountToAdd);
		}

		[CommandDescription("Adds an amount of ancient amber to the specified team.")]
		void AddAncientAmber(int teamId, int amountToAdd)
		{
			// The ancient amber commands send ResourceType.Ore.
			_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
				teamId,
				ResourceType.Ore,
				amountToAdd,
				ResourceOrigin.GameAction));
		}
		[CommandDescription("Adds an amount of ancient amber to the current team.")]
		void AddGlimmerweave(int amountToAdd = 20)
		{
			AddGlimmerweave(_adventureFacade.Teams.LocalTeamInControlId, amountToAdd);
		}

		[CommandDescription("Adds an amount of ancient amber to the specified team.")]
		void AddGlimmerweave(int teamId, int amountToAdd)
		{
			// The glimmerweave commands send ResourceType.Rune.
			_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
				teamId,
				ResourceType.Rune,
				amountToAdd,
				ResourceOrigin.GameAction));
		}
		
		[CommandDescription("Adds an amount of celestial ore to the current team.")]
		void AddCelestialOre(int amountToAdd = 20)
		{
			AddCelestialOre(_adventureFacade.Teams.LocalTeamInControlId, amountToAdd);
		}

		[CommandDescription("Adds an amount of celestial ore to the specified team.")]
		void AddCelestialOre(int teamId, int amountToAdd)
		{
			_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
				teamId,
				ResourceType.CelestialOre,
				amountToAdd,
				ResourceOrigin.GameAction));
		}

		[CommandDescription("Adds max resources to the current team")]
		void AddMaxResources()
		{
			AddMaxResources(_adventureFacade.Teams.LocalTeamInControlId);
		}

		[CommandDescription("Adds max resources to a team")]
		void AddMaxResources(int teamId)
		{
			// Sends one request per ResourceType value. Each request adds the cap that
			// GetMaxAmount reports for a zero-amount Resource of that type; the Resource instance
			// exists only to reach that cap.
			foreach (ResourceType resourceType  in System.Enum.GetValues(typeof(ResourceType)))
			{
				Resource resource = new Resource(resourceType, 0);
				_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
					teamId,
					resource.Type,
					resource.GetMaxAmount(),
					ResourceOrigin.GameAction));
			}
		}
		
		[CommandDescription("Adds reasonable resources to the current team")]
		void AddReasonableResources()
		{
			AddReasonableResources(_adventureFacade.Teams.LocalTeamInControlId);
		}

		[CommandDescription("Adds reasonable resources to a team")]
		void AddReasonableResources(int teamId)
		{
			foreach (ResourceType resourceType  in System.Enum.GetValues(typeof(ResourceType)))
			{
				// dResource is used only for its Type, which equals the loop's resourceType.
				Resource dResource = new Resource(resourceType, 0);
				int amount = 0;
				// A type missing from this switch keeps amount 0, so a request is still sent for
				// it but adds nothing. For example, Gold receives 12400 and Rune receives 1.
				switch (resourceType)
				{
					case ResourceType.Gold: amount = 12400; break;
					case ResourceType.Wood: amount = 8; break;
					case ResourceType.Stone: amount = 17; break;
					case ResourceType.Ore: amount = 3; break;
					case ResourceType.Rune: amount = 1; break;
					case ResourceType.CelestialOre: amount = 9; break;
				}
				_game.server.Commands.ProcessServerRequest(new AddResourceCommand.Request(
					teamId,
					dResource.Type,
					amount,
					ResourceOrigin.GameAction));
			}
		}
		
		[CommandDescription("Wipe out the resources of the current team")]
		void EmptyResources()
		{
			EmptyResources(_adventureFacade.Teams.LocalTeamInControlId);
		}
		
		[CommandDescription("Wipe out the resources of the current team")]
		void EmptyResources(int teamId)
		{
			foreach (ResourceType resourceType  in System.Enum.GetValues(typeof(ResourceType)))
			{
				// The withdrawal amount is the team's current balance for this type, read from the
				// client facade during the loop. That brings each type to zero as the client sees
				// it. ExpenseType.Debug marks the expense.
				_game.server.Commands.ProcessServerRequest(new WithdrawResourceCommand.Request(
					teamId, resourceType,
					_adventureFacade.Teams.Get(teamId).Resources.GetResource(resourceType).Amount,
					WithdrawResourceCommand.ExpenseType.Debug));
			}
		}

		[CommandDescription("Adds a random artifact to the current wielder")]
		void AddRandomArtifact(int artifacts = 1)
		{
			// With no commander selected, the command only logs a warning and sends no request.
			if (_selectionHandler.SelectedCommander == null)
			{
				Debug.LogWarning("Select a wielder to award a random artifact to");
				return;
			}
			for (int i = 0; i < artifacts; i++)
			{
				// The cast to uint truncates the time before the multiply. At 12.7 seconds since
				// startup the seed is 12 * 10000 = 120000, so every loop iteration within the same
				// second passes the same seed.
				ArtifactTypes artifactType = ((ArtifactTypes[])System.Enum.GetValues(typeof(ArtifactTypes))).Random(
					(uint)UnityEngine.Time.realtimeSinceStartup * 10000u);
				
				_game.server.Commands.ProcessServerRequest(new CreateArtifactCommand.Request(
					artifactType, _selectionHandler.SelectedCommander.Id));
			}
		}

		[CommandDescription("Adds a specific artifact to the current wielder")]
		void AddSpecificArtifact(ArtifactTypes artifactId)
		{
			if (_selectionHandler.SelectedCommander == null)
			{
				Debug.LogWarning("Select a wielder to award the artifact to");
				return;
			}

			_game.server.Commands.ProcessServerRequest(new CreateArtifactCommand.Request(
				artifactId, _selectionHandler.SelectedCommander.Id));
		}

		[CommandDescription("Adds experience to the current wielder")]
		string GetExperience(int experience = 500)
		{
			// Returns an empty string on success so the console prints nothing. The message is
			// returned only when no commander is selected.
			if (_selectionHandler.SelectedCommander != null)
			{
				GetExperience(_selectionHandler.SelectedCommander.Id, experience);
				return string.Empty;
			}

			return "You need to select a commander or specify a commander id!";
		}

		[CommandDescription("Adds a lot of movement to the selected commander")]
		string AddLotsOfMovement()
		{
			// Both conditions are checked because the request goes through _game.server, which
			// this client has only when it holds the server.
			if (_selectionHandler.SelectedCommander != null && _game.server != null)
			{
				// Sends the same movement bacteria request ten times, where AddLagomMovement below
				// sends it once.
				for (int i = 0; i < 10; i++)
				{
					_game.server.Commands.ProcessServerRequest(
						new AddAdventureBacteriaCommand.Request
						(
							_selectionHandler.SelectedCommander.Id,
							typeof(CommanderState),
							BacteriaTypes.MoveCommanderBacteria,
							new BacteriaDuration(
								BacteriaDurationType.BeforeDate,
								1
							),
							default,
							null)
					);
				}
				return string.Empty;
			}

			return "You need to select a commander and be the server!";
			
		}

		[CommandDescription("Adds lagom movement to the selected commander")]
		string AddLagomMovement()
		{
			if (_selectionHandler.SelectedCommander != null && _game.server != null)
			{
				_game.server.Commands.ProcessServerRequest(
					new AddAdventureBacteriaCommand.Request
					(
						_selectionHandler.SelectedCommander.Id,
						typeof(CommanderState),
						BacteriaTypes.MoveCommanderBacteria,
						new BacteriaDuration(
							BacteriaDurationType.BeforeDate,
							1
						),
						default,
						null)
				);
				return string.Empty;
			}

			return "You need to select a commander and be the server!";
			
		}
		
		[CommandDescription("Adds experience to a specific wielder")]
        void GetExperience(int commanderId, int experience)
        {
            // Adds experience with AddCommanderXPType.AddNewance and XpSource.Unknown. The
            // selected-commander overload above and the delayed level-up coroutine build this same
            // request.
            _game.server.Commands.ProcessServerRequest(new AddCommanderXPCommand.Request(
                commanderId,
                experience,
                AddCommanderXPType.AddNewance,
                XpSource.Unknown));
        }
		
		[CommandDescription("Add all skills to the selected commander")]
		void AddAllSkills()
		{
			if (_selectionHandler.SelectedCommander != null)
			{
				AddAllSkills(_selectionHandler.SelectedCommander.Id);
			}
		}
		
		[CommandDescription("Add all skills to a specific commander")]
		void AddAllSkills(int commanderId)
		{
			// Raises each SkillTypes value by one level through AddSkill. A commander that already
			// has some skills therefore gains one level in each, not the maximum.
			foreach (SkillTypes skillType in System.Enum.GetValues(typeof(SkillTypes)))
			{
				AddSkill(commanderId, skillType);
			}
		}

		[CommandDescription("Add a skill to the selected commander")]
		void AddSkill(SkillTypes skill)
		{
			if (_selectionHandler.SelectedCommander != null)
			{
				AddSkill(_selectionHandler.SelectedCommander.Id, skill);
			}
		}
		
		[CommandDescription("Unlocks all troop slots to the selected commander")]
		void MaxCommand()
		{
			if (_selectionHandler.SelectedCommander == null)
			{
				return;
			}
			
			// Requests the Command skill at level 9 directly rather than stepping up from the
			// current level. With no selected commander it returns without sending anything.
			_game.server.Commands.ProcessServerRequest(new AddSkillCommand.Request(
				_selectionHandler.SelectedCommander.Id, new SkillReference(SkillTypes.Command, 9), true));
		}
		
		[CommandDescription("Add a skill to a specific commander")]
		void AddSkill(int commanderId, SkillTypes skill)
		{
			// Reads the commander's current level in the skill from the client facade and requests
			// the next one. For example, level 2 leads to a request for level 3.
			var skillLevel = _adventureFacade.Commanders.Get(commanderId).GetLevelOfSkill(skill);
			_game.server.Commands.ProcessServerRequest(new AddSkillCommand.Request(commanderId, new SkillReference(skill, skillLevel+1), true));
		}

		[CommandDescription("Causes the selected commander to level up one level with an optional delay")]
		string LevelUp(float delay = 0)
		{
			if (_selectionHandler.SelectedCommander == null)
			{
				return "You need to select a commander or specify a commander id!";
			}

			var commander = _selectionHandler.SelectedCommander;
			// XP still missing for the next level. If level 4 needs 2000 XP and the commander has
			// 1500, this gives 500.
			var xpRemaining = CommanderLevelUtility.GetExperienceForLevel(commander.Level + 1) - commander.Stats.Experience;
			
			// The commander id and XP amount are captured now. The request is sent after the delay
			// even if the selection changes in the meantime.
			StartCoroutine(delayedXpCommand(commander.Id, xpRemaining, delay));
			return string.Empty;
		}

		[CommandDescription("Add troops to each town recruitment pool of the team")]
		void AddTroopsToPool(int amountToAdd = 20)
		{
			// Purchasable units come from the faction of the local team, and this one list is
			// reused for every town that team owns.
			var troopReferences = _factionLookup.GetPurchasableUnitsAsReferences(_adventureFacade.Teams.LocalTeamInControl.FactionIndex);
			var teamId = _adventureFacade.Teams.LocalTeamInControlId;
			
			foreach (var mapEntity in _adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(teamId))
			{
				List<TroopReference> refList = new List<TroopReference>();
				
				foreach (var refTroop in troopReferences)
				{
					var unitData = _factionLookup.GetUnit(refTroop);
					// Each unit's amount is capped at its max troop size. With a max of 15 and
					// amountToAdd 20, the pool receives 15.
					TroopReference newRefTroop = new TroopReference(refTroop, Mathf.Min(unitData.Stats.MaxTroopSize.GetValue(), amountToAdd));
					refList.Add(newRefTroop);
				}
				// Sends one request per owned entity that has a town recruitment pool, each
				// carrying the full list of capped references.
				_game.server.Commands.ProcessServerRequest(new AddRecruitmentPoolCommand.Request(refList, mapEntity.Id));	
			}
			
		}

		[CommandDescription("Add a random troop to the selected commander")]
		string AddRandomTroop()
		{
			if (_selectionHandler.SelectedCommander != null)
			{
				var commander = _selectionHandler.SelectedCommander;
				// Uses the commander's current troop count as the slot, so a commander with 3
				// troops gets the new troop in slot 3.
				var slot = _adventureFacade.Troops.GetForCommander(commander.Id).Count();
				var unitIndex = Fennelia.Utilities.Random.Range(0, 8);
				
				// The request takes the commander itself, a fixed 1, a unit index from Range(0, 8)
				// and a count of 250.
				var command = new AddTroopCommand.Request(commander, 1, unitIndex, 250, 
					TroopUpgradeType.Default, slot);
				
				_game.server.Commands.ProcessServerRequest(command);
				return string.Empty;
			}

			return "No commander is selected!";
		}

		[CommandDescription("Remove all troops of the selected commander")]
		string RemoveTroops()
		{
			if (_selectionHandler.SelectedCommander != null)
			{
				var commander = _selectionHandler.SelectedCommander;
				var troops = _adventureFacade.Troops.GetForCommander(commander.Id);
				// Sends one removal request per troop the client currently lists for the
				// commander.
				foreach (var troopState in troops)
				{
					var command = new RemoveTroopCommand.Request(troopState.Id);
				
					_game.server.Commands.ProcessServerRequest(command);
				}
				
				return string.Empty;
			}

			return "No commander is selected!";
		}

		[CommandDescription("Kills a specific commander with an id")]
		void KillCommander(int commanderId)
		{
			// Wraps the single commander in a one-element list so the same loop serves single and
			// bulk kills.
			KillCommanders(new List<ICommanderState>{_adventureFacade.Commanders.Get(commanderId)});
		}

		[CommandDescription("Kills the selected commander")]
		void KillCommander()
		{
			if (_selectionHandler.SelectedCommander != null)
			{
				KillCommanders(new List<ICommanderState>{_adventureFacade.Commanders.Get(_selectionHandler.SelectedCommander.Id)});
			}
		}

		[CommandDescription("Removes a specific commander with an id")]
		void RemoveCommander(int commanderId)
		{
			RemoveCommanders(new List<ICommanderState>{_adventureFacade.Commanders.Get(commanderId)});
		}

		[CommandDescription("Removes the selected commander")]
		void RemoveCommander()
		{
			if (_selectionHandler.SelectedCommander != null)
			{
				RemoveCommanders(new List<ICommanderState>{_adventureFacade.Commanders.Get(_selectionHandler.SelectedCommander.Id)});
			}
		}

		[CommandDescription("Kills a specific team with an id")]
		void KillTeam(int teamId)
		{
			_game.server.Commands.ProcessServerRequest(new KillTeamCommand.Request(teamId));
		}

		[CommandDescription("Kills all hostiles on the map")]
		void KillHostiles()
		{
			// Selects commanders by GetIsEmpty rather than by team, and removes them with
			// RemoveCommanders instead of killing them.
			RemoveCommanders(_adventureFacade.Commanders.All.Where(x => x.GetIsEmpty()).ToList());
		}

		/// <summary>
		/// Removal sends RemoveCommanderCommand with both flags true. KillCommanders below sends
		/// KillCommanderCommand instead, so the two paths reach different server commands.
		/// </summary>
		void RemoveCommanders(List<ICommanderState> commanders) 
		{
			foreach (var commander in commanders)
			{
				_game.server.Commands.ProcessServerRequest(new RemoveCommanderCommand.Request(commander.Id, true, true));
			}
		}

		void KillCommanders(List<ICommanderState> commanders) 
		{
			foreach (var commander in commanders)
			{
				_game.server.Commands.ProcessServerRequest(new KillCommanderCommand.Request(commander.Id));
			}
		}

		[CommandDescription("Adds a troop to the selected wielder or building")]
		string AddTroop(int faction, int unit, int count = -1)
		{
			// The three AddTroop variants differ only in the upgrade type passed to
			// InternalAddTroop.
			return InternalAddTroop(faction, unit, TroopUpgradeType.Default, count);
		}
		
		[CommandDescription("Adds a troop to the selected wielder or building")]
		string AddUpgradedTroop(int faction, int unit, int count = -1)
		{
			return InternalAddTroop(faction, unit, TroopUpgradeType.Upgrade, count);
		}
		
		[CommandDescription("Adds a troop to the selected wielder or building")]
		string AddSuperUpgradedTroop(int faction, int unit, int count = -1)
		{
			return InternalAddTroop(faction, unit, TroopUpgradeType.Upgrade2, count);
		}
		
		string InternalAddTroop(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int count = -1)
		{
			// Resolves the facade, selection handler and server command processor from the game
			// contexts at call time instead of using the injected fields.
			var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
			var selectionHandler = _game.client.Context.GetInstance<ISelectionHandler>();
			var serverCommandProcessor = _game.server.Context.GetInstance<ICommandProcessor>();
			
			// The unit definition is looked up for the requested upgrade type so that the cap
			// matches that tier.
			int maxTroopSize = adventureFacade.Troops.GetUnitDefinition(new TroopReference(factionIndex, unitIndex, 0, upgradeType)).Stats.MaxTroopSize.GetValue();
			// A count of zero or less means a full stack. With a max of 30, count -1 gives 30,
			// count 50 gives 30 and count 10 gives 10.
			count = count <= 0 ? maxTroopSize : math.min(maxTroopSize, count);
			
			if (selectionHandler.SelectedCommander != null)
			{
				// Takes the first free formation index of the selected commander. First() throws
				// InvalidOperationException when no formation is free.
				var firstIndex = new Queue<int>(BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(adventureFacade.Troops.GetForCommander(selectionHandler.SelectedCommander.Id)))).First();
			
				// A selected commander takes priority over a selected map entity. The parent type
				// tells the server which kind of id it receives.
				var request = new AddTroopCommand.Request(selectionHandler.SelectedCommander.Id, TroopParentType.Commander, factionIndex, unitIndex, count, upgradeType, firstIndex);
				serverCommandProcessor.SendRequest(request);
			}
			else if (selectionHandler.SelectedMapEntity != null)
			{
				// Same formation lookup as the commander branch, applied to the troops of the
				// selected map entity.
				var firstIndex = new Queue<int>(BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(adventureFacade.Troops.GetForMapEntity(selectionHandler.SelectedMapEntity.Id)))).First();

				var request = new AddTroopCommand.Request(selectionHandler.SelectedMapEntity.Id, TroopParentType.MapEntity, factionIndex, unitIndex, count, upgradeType, firstIndex);
				serverCommandProcessor.SendRequest(request);
			}
			else
			{
				return "Can't upgrade troop because nothing is selected. Please either select a wielder or a building containing troops";
			}
			
			return string.Empty;
		}

		[CommandDescription("Destroys all buildings for given team")]
		string DestroyAllBuildings(int teamId){
			var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
			var serverCommandProcessor = _game.server.Context.GetInstance<ICommandProcessor>();

			// Destroys only entities in the AreaExpert category that the given team owns, sending
			// one request per entity with reason SystemAction.
			foreach(var mapEntity in adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.AreaExpert)){
				var request = new DestroyMapEntityCommand.Request(mapEntity.Id, DestroyReason.SystemAction);
				serverCommandProcessor.SendRequest(request);
			}

			return string.Empty;
		}

		[CommandDescription("Drown the world in a sea of gold")]
		void SeaOfGold()
		{
			// The commander check comes before any tile is created, so a missing selection leaves
			// the map unchanged.
			if (_selectionHandler.SelectedCommander == null)
			{
				Debug.LogWarning("Select a wielder to drown the world in gold");
				return;
			}

			// Skips the outer ring of the map. On a 64 by 64 level, x and y each run from 1 to 62.
			for (int yB = 1; yB < _adventureFacade.Level.Height-1; yB++)
				for (int xB = 1; xB < _adventureFacade.Level.Width-1; xB++)
				{
					var pos = new Vector2Int(xB, yB);
					// Places a gold tile only where the local team could move. The -1 arguments
					// are passed through unchanged.
					if (_adventureFacade.Level.IsValidMoveDestination(_adventureFacade.Teams.LocalTeamInControlId, pos))
					{
						_game.server.Commands.ProcessServerRequest(
							new CreateAdventureMapEntityCommand.Request(
								(ushort)MapEntityType.SuperBoonGoldTile, pos, -1, -1, -1, -1));
					}

				}
			
			// This needs a selected commander, which is checked before any tiles are created.
			_game.server.Commands.ProcessServerRequest(new AddAdventureBacteriaCommand.Request
			(
				_selectionHandler.SelectedCommander.Id,
				_selectionHandler.SelectedCommander.GetType(),
				BacteriaTypes.SeaOfGoldTileEffect,
				new BacteriaDuration(
					BacteriaDurationType.Permanent,
					1
				),
				default,
				null)
			);
			
		}

		[CommandDescription("Win the game using the Last Team Standing win condition")]
		string Win(int teamId)
		{
			// The win request names the partnership that contains the team, not the team itself.
			var partnership = _adventureFacade.Teams.GetPartnershipByTeamId(teamId);
			_game.server.Commands.ProcessServerRequest(new WinConditionCompletedCommand.Request(partnership.Id, AdventureWinCondition.LastCivilizationStanding));
			return "Congratulations on your strategic brilliance!";
        }

		[CommandDescription("Win the game using the Last Team Standing win condition")]
		string Win()
		{
			return Win(_adventureFacade.Teams.LocalTeamInControlId);
		}

		[CommandDescription("Disband all wielders and destroy all towns and settlements")]
		string Lose()
		{
			var teamId = _adventureFacade.Teams.LocalTeamInControlId;
			// Kills every commander of the local team, then destroys its towns and settlements.
			// Removal from round data comes last, after its entities are gone.
			_adventureFacade.Commanders.GetForTeam(teamId).ForEach(cs => 
			{
				_game.server.Commands.ProcessServerRequest(new KillCommanderCommand.Request(cs.Id));
			});
			_adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town).ForEach(me => 
			{
				_game.server.Commands.ProcessServerRequest(new DestroyMapEntityCommand.Request(me.Id, DestroyReason.SystemAction));
			});
			_adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement).ForEach(me => 
			{
				_game.server.Commands.ProcessServerRequest(new DestroyMapEntityCommand.Request(me.Id, DestroyReason.SystemAction));
			});

			_game.server.Commands.ProcessServerRequest(new UpdateRoundDataCommand.Request(_adventureFacade.Teams.LocalTeamInControlId, UpdateRoundDataAction.RemoveTeam));
			return "Bye!";
        }

		[CommandDescription("Lists all the teams in the game")]
		string ListTeams()
		{
			var returnValue = string.Empty;
			foreach (var ts in _adventureFacade.Teams.All)
			{
				// Each entry starts with a newline, so the output begins on its own line. An empty
				// team list returns an empty string.
				returnValue += $"\n {ts.Id}. - {_platformNameManager.GetName(ts)}. AiMode:{ts.AiMode} IsNeutral:{ts.GetIsNeutral()}";
			}

			return returnValue;
		}

		[CommandDescription("Toggles the region system debugger")]
		string ToggleRegionDebugger()
		{
			var enabled = false;
			// Opens the window when it is closed and closes it otherwise. The return value reports
			// the state the window ends up in.
			if (!_sceneDebuggerWindowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureRegionDebugger))
			{
				enabled = true;
				_sceneDebuggerWindowManager.OpenWindow(SceneDebuggerWindowType.AdventureRegionDebugger);
			}
			else
			{
				_sceneDebuggerWindowManager.CloseWindow(SceneDebuggerWindowType.AdventureRegionDebugger);
			}

			string wasEnabled = enabled ? "enabled" : "disabled";
			return "Region debugger was " + wasEnabled;
		}

		[CommandDescription("Toggles the ai of a specific team")]
		string ToggleAiForTeam(int teamId)
		{
			// Reads the current mode from the server facade rather than the client facade.
			var serverAdventureFacade = _game.server.Context.GetInstance<IServerAdventureFacade>();
			var team = serverAdventureFacade.Teams.Get(teamId);

			var mode = team.AiMode;
			// Any mode other than Enabled becomes Enabled, so a third mode value would also be
			// switched on.
			mode = mode == AiMode.Enabled ? AiMode.Disabled : AiMode.Enabled;

			_game.server.Commands.ProcessServerRequest(new SetAiModeCommand.Request(teamId, mode));
		    
			return "TEAM with ID: " + team.Id + " AI set to " + mode;
		}

		[CommandDescription("Claim all entities on the map")]
		void ClaimEverything()
		{
			ClaimEverything(_adventureFacade.Teams.LocalTeamInControlId);
		}
		
		[CommandDescription("Claim all entities on the map")]
		void ClaimEverything(int teamId)
		{
			var factionFacade = _game.server.Context.GetInstance<IServerAdventureFacade>();
			// Claims through the team's first commander as returned by GetForTeam with true.
			// First() throws if the team has none.
			var commander = factionFacade.Commanders.GetForTeam(teamId, true).First();
			
			foreach (var entity in factionFacade.MapEntities.All)
			{
				// Skips hidden entities, towns and anything the team already owns. Ownership is
				// read from the client facade while the entity list comes from the server facade.
				if (entity.IsVisibleInGame && _adventureFacade.MapEntities.GetOwningTeamId(entity.Id) != teamId && entity.Category != MapEntityCategory.Town)
				{
					_game.server.Commands.ProcessServerRequest(new ClaimMapEntityCommand.Request(commander.Id, entity.Id, ClaimMapEntityAction.Claim));
				}
			}
		}
		
		[CommandDescription("Have the AI make a decision for the current player")]
		string AiMakeDecision()
		{
			// Only a hosting client holds the server-side AI instance resolved below.
			if(!_game.isHosting)
			{
				return "This command only works when you are hosting the game";
			}

			_game.server.Context.GetInstance<IAdventureAi>().MakeDecision();
			return string.Empty;
		}

		[CommandDescription("Upgrades the troops of the currently selected commander")]
		string UpgradeTroops(int slot, int amount = -1)
		{
			var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
			var selectionHandler = _game.client.Context.GetInstance<ISelectionHandler>();

			// A negative amount means all troops in the slot, and the messages reflect that.
			var amountStr = amount < 0 ? "all" : amount.ToString();
			ITroopState troop;
			IRecruitmentPoolComponent recruitmentPool;
			TroopUpgradeType upgradeType;
			ValidationResult canResult;
			
			if (selectionHandler.SelectedCommander != null)
			{
				// A commander has no pool of its own, so the first town of the local team supplies
				// the recruitment pool.
				var towns = _adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(_adventureFacade.Teams.LocalTeamInControlId).ToArray();
				if(!towns.Any()){
					return "Can't upgrade troop for this commander because you don't have any towns.";
				}
				
				recruitmentPool = towns[0].GetComponent<ITownRecruitmentPoolComponent>();
				// SingleOrDefault yields null for an empty slot and throws if more than one troop
				// reports the same formation index.
				troop = _adventureFacade.Troops.GetForCommander(selectionHandler.SelectedCommander.Id).SingleOrDefault(x => x.FormationIndex == slot);	
			}
			else if (selectionHandler.SelectedMapEntity != null)
			{
				// A selected building must carry its own recruitment pool, and its troops are
				// searched by slot the same way.
				if (!selectionHandler.SelectedMapEntity.TryGetComponent(out recruitmentPool))
				{
					return "Can't upgrade troop in this building because it doesn't have a recruitment pool";
				}
				
				troop = _adventureFacade.Troops.GetForMapEntity(selectionHandler.SelectedMapEntity.Id).SingleOrDefault(x => x.FormationIndex == slot);
			}
			else
			{
				return "Can't upgrade troop because nothing is selected. Please either select a wielder or a building containing troops";
			}

			if (troop == null)
			{
				return $"No troop found at slot {slot}";	
			}

			// The target tier is the enum value one above the troop's current one.
			upgradeType = (TroopUpgradeType)((int)troop.Reference.UpgradeType + 1);
			// Validates on the client before sending. The error codes are mapped to messages
			// below, and any unlisted code falls back to the generic text.
			canResult = adventureFacade.Commands.CanUpgradeTroops(troop.Id, upgradeType, recruitmentPool, amount);
			
			if (!canResult.success)
			{
				switch (canResult.errorCode)
				{
					case 1:
						return "Can't upgrade zero troops";
					case 2:
					case 6:
						return "Can't afford upgrade";
					case 7:
						return "Can't fit upgraded troops in inventory";
					case 5:
						return "Not enough units in the recruitment pool";
					default:
						return $"Unable to upgrade {amountStr} troops at slot {slot}";
				}
			}

			adventureFacade.Commands.UpgradeTroops(troop.Id, upgradeType, recruitmentPool, amount);
			
            return $"Successfully upgraded {amountStr} troops at slot {slot}";
		}
		
		[CommandDescription("Automatically merges the troops of the selected wielder or building")]
		void AutoMergeTroops()
		{
			var selectionHandler = _game.client.Context.GetInstance<ISelectionHandler>();
			
			// A selected commander is merged in preference to a selected map entity. With neither
			// selected, nothing happens.
			if (selectionHandler.SelectedCommander != null)
			{
				_adventureFacade.Commands.AutoMergeTroops(selectionHandler.SelectedCommander.Id, TroopParentType.Commander);
			}
			else if (selectionHandler.SelectedMapEntity != null)
			{
				_adventureFacade.Commands.AutoMergeTroops(selectionHandler.SelectedMapEntity.Id, TroopParentType.MapEntity);
			}
		}
					
		[CommandDescription("Teleports the selected wielder to this point")]
		string Teleport(string name)
		{
			if (!_game.isHosting)
			{
				return "This command only works if you are the server";
			}
			
			var commander = _selectionHandler.SelectedCommander;
			if (commander == null)
			{
				return "No commander is selected";
			}

			var serverCommandProcessor = _game.server.Context.GetInstance<ICommandProcessor>();
			// TryTeleport writes its follow-up commands into this container instead of sending
			// them. Execute then runs them through the server processor, and result carries the
			// message to show.
			var triggeredCommands = new TriggeredCommandsContainer();
			
			TeleportTriggerData.TryTeleport(_adventureFacade, triggeredCommands, commander, TeleportSource.GameAction, name, false, out var result, out var tile);
			
			triggeredCommands.Execute(serverCommandProcessor as IServerCommandProcessor);
			
			return result;
		}
		
		[CommandDescription("Teleports the selected wielder to this point")]
		string Teleport(int x, int y)
		{
			if (!_game.isHosting)
			{
				return "This command only works if you are the server";
			}
			
			var commander = _selectionHandler.SelectedCommander;
			if (commander == null)
			{
				return "No commander is selected";
			}

			// Checks hosting and selection here, then reuses the id-based overload, which checks
			// hosting again.
			return Teleport(commander.Id, x, y);
		}

		[CommandDescription("Teleports the designated wielder to this point")]
		string Teleport(int commanderID, int x, int y)
		{
			if (!_game.isHosting)
			{
				return "This command only works if you are the server";
			}
			
			var commander = _adventureFacade.Commanders.Get(commanderID);
			if (commander == null)
			{
				return $"Commander {commanderID} not found";
			}

			var commanderName = _adventureFacade.Commanders.GetName(commander.Id);
			// Sends a teleport to the raw tile coordinates. The returned text only reports the
			// request and does not confirm the move.
			_game.server.Context.GetInstance<ICommandProcessor>().SendRequest(
				new TeleportCommanderCommand.Request
              	{
                    CommanderId = commanderID,
                    Source = TeleportSource.GameAction,
                    Location = new Vector2Int(x, y),
              	});
			return $"Teleporting {commanderName} to ({x},{y})";
		}

		[CommandDescription("Teleports the selected wielder to this map entity")]
		string TeleportToMapEntity(int mapEntityId)
		{
			if (!_game.isHosting)
			{
				return "This command only works if you are the server";
			}
			
			var commander = _selectionHandler.SelectedCommander;
			if (commander == null)
			{
				return "No commander is selected";
			}

			return TeleportToMapEntity(commander.Id, mapEntityId);
		}

		[CommandDescription("Teleports the indicated wielder to this map entity")]
		string TeleportToMapEntity(int commanderId, int mapEntityId)
		{
			if (!_game.isHosting)
			{
				return "This command only works if you are the server";
			}
			
			var commander = _adventureFacade.Commanders.Get(commanderId);
			if (commander == null)
			{
				return $"Commander {commanderId} not found";
			}

			var mapEntity = _adventureFacade.MapEntities.Get(mapEntityId);
			if (mapEntity == null)
			{
				return $"Map entity {mapEntityId} not found";
			}

			var commanderName = _adventureFacade.Commanders.GetName(commander.Id);
			_game.server.Context.GetInstance<ICommandProcessor>().SendRequest(
				new TeleportCommanderCommand.Request
              	{
                    CommanderId = commanderId,
                    Source = TeleportSource.GameAction,
                    Location =  mapEntity.Position,
              	});
			// Shows the last slash-separated part of the entity's name key; a key of a/b/c
			// displays as c.
			return $"Teleporting {commanderName} to {mapEntity.NameKey.Split('/').Last()}";
		}

		[CommandDescription("Creates a town portal at the currently selected wielder")]
		string TownPortal()
		{
			if (!_game.isHosting)
			{
				return "This command only works if you are the server";
			}
			
			if (_selectionHandler.SelectedCommander == null)
			{
				return "Select a wielder to award a random artifact to";
			}

			// Requests a town portal for the selected commander through the server command
			// processor.
			_game.server.Context.GetInstance<ICommandProcessor>().SendRequest(
				new CommanderTownPortalCommand.Request(_selectionHandler.SelectedCommander.Id));
			
			return string.Empty;
		}

		[CommandDescription("Set a new seed for the adventure state")]
		string NewInstanceRandomSeed()
		{
			var before = _adventureFacade.InstanceRandomSeed;
			// Truncating DateTime ticks to int keeps the low 32 bits, so the new seed can be
			// negative. The change is made on the client facade only.
			_adventureFacade.InstanceRandomSeed = (int)System.DateTime.Now.Ticks;
			
			return $"Adventure state instance random seed changed from {before} to {_adventureFacade.InstanceRandomSeed}";
		}

		[CommandDescription("Lists all currently active command waiters")]
		string ListCommandWaiters()
		{
			// One waiter identifier per line; with no active waiters the result is an empty
			// string.
			return string.Join("\n", _commandWaiter.WaitDebugIdentifiers);
		}

        [CommandDescription("Toggles the fog on and off")]
        void ToggleFog() 
        {
            // Normal switches to Explored with the fog hidden. Any other state switches to Normal
            // with the fog visible.
            var state = (_fogManager.State == FogManagerState.Normal) ? FogManagerState.Explored : FogManagerState.Normal;
            _fogManager.Visible = state == FogManagerState.Normal;
            _fogManager.State = state;
        }

		[CommandDescription("Explore the whole map")]
		string ExploreAll()
		{
			// Explores from the map centre with a radius equal to the larger side. A 100 by 60 map
			// gives centre (50,30) and range 100.
			var central = new Vector2Int(_adventureFacade.Level.Width / 2, _adventureFacade.Level.Height / 2);
			var range = System.Math.Max(_adventureFacade.Level.Width, _adventureFacade.Level.Height);

			// Explores on both the server and the client facade, so each holds the revealed area
			// for the local team.
			_game.server.Context.GetInstance<IServerAdventureFacade>().Level.ExplorePoint(
                _adventureFacade.Teams.LocalTeamInControlId,
                central,
                range);
			
			_adventureFacade.Level.ExplorePoint(_adventureFacade.Teams.LocalTeamInControlId, central, range);

			var previousFogState = _fogManager.State;
			// Sets the fog state to the opposite value and then back again, so the final state is
			// unchanged while both assignments pass through the setter.
			_fogManager.State = (_fogManager.State == FogManagerState.Normal) ? FogManagerState.Explored : FogManagerState.Normal;
			_fogManager.State = previousFogState; //Ha!

            return "All is revealed";
		}
        
        [CommandDescription("Toggles the path")]
        void TogglePath() 
        {
            // XOR flips each layer's bit in the main camera's culling mask, so calling this twice
            // restores the mask. LayerMask.NameToLayer returns -1 for an unknown name.
            Camera.main.cullingMask ^= 1 << LayerMask.NameToLayer("Grid");
            Camera.main.cullingMask ^= 1 << LayerMask.NameToLayer("GridNoPostProcessing");
        }

		[CommandDescription("Hides the hud")]
		void HideHUD()
		{
			// Forces the whole HUD hidden through the HUD state debugger. The element overloads
			// below act on a single AdventureHUDElement.
			_hudStateHandler.HideHUDForced();
		}

		[CommandDescription("Hides a specific HUD element")]
		void HideHUD(AdventureHUDElement element)
		{
			_hudStateHandler.HideHUDElement(element);
		}

		[CommandDescription("Shows the hud")]
		void ShowHUD()
		{
			_hudStateHandler.ShowHUDForced();
		}

		[CommandDescription("Shows a specific hud element")]
		void ShowHUD(AdventureHUDElement element)
		{
			_hudStateHandler.ShowHUDElement(element);
		}

		[CommandDescription("Shows the online client menu")]
		void ShowOnlineClientMenu()
		{
			// Uses ?. so nothing happens when no adventure menu system is present.
			_menuSystemManager.AdventureMenusystem?.ShowOnlineClientMenu();
		}

		[CommandDescription("Set the current time, where 0 = night and 1 = day")]
		void Time(float value)
		{
			// Each weather setter builds a full condition from the static Atmosphere values and
			// replaces only the one field it is named after. The override stays in place until
			// ResetAtmosphere.
			_atmosphereAdapter?.SetOverrideCondition(new AtmosphereCondition()
			{
				time = value,
				wind = Atmosphere.wind,
				rain = Atmosphere.rain,
				thunder = Atmosphere.thunder
			});
		}
		
		[CommandDescription("Set the current rain, where 0 = nothing and 1 = a lot")]
		void Rain(float value)
		{
			_atmosphereAdapter?.SetOverrideCondition(new AtmosphereCondition()
			{
				time = Atmosphere.time,
				wind = Atmosphere.wind,
				rain = value,
				thunder = Atmosphere.thunder
			});
		}
		
		[CommandDescription("Set the current wind, where 0 = nothing and 1 = a lot")]
		void Wind(float value)
		{
			_atmosphereAdapter?.SetOverrideCondition(new AtmosphereCondition()
			{
				time = Atmosphere.time,
				wind = value,
				rain = Atmosphere.rain,
				thunder = Atmosphere.thunder
			});
		}
		
		[CommandDescription("Set the current thunder, where 0 = nothing and 1 = a lot")]
		void Thunder(float value)
		{
			_atmosphereAdapter?.SetOverrideCondition(new AtmosphereCondition()
			{
				time = Atmosphere.time,
				wind = Atmosphere.wind,
				rain = Atmosphere.rain,
				thunder = value
			});
		}

		[CommandDescription("Resets the current time of day and lets the regular system work as intended")]
		void ResetAtmosphere()
		{
			// Clears the override so the regular atmosphere values apply again.
			_atmosphereAdapter?.ResetOverrideCondition();
		}

		[CommandDescription("Logs info about the current atmosphere conditions")]
		string LogAtmosphere()
		{
			AdventureMapMetadata metadata = _adventureFacade.Level.GetMap().Metadata;

			// Reads IsOverridden directly, so this command needs the optional adapter to be bound.
			// The three reported conditions come from the map metadata.
			string overridden = _atmosphereAdapter.IsOverridden ? "overridden" : "not overriden";
			return $"Default: {metadata.DefaultAtmosphereCondition}\n" +
				$"Current: {metadata.AtmosphereCondition} ({overridden})\n" +
				$"Offset: {metadata.AtmosphereOffsetCondition}";
		}
		
		[CommandDescription("Enables automatic camera panning at given speeds")]
		void AutoPan(float x = 0, float y = 0)
		{
			// Writes a static field on the controller, so the speed applies to every controller
			// instance. AutoPan with no arguments sets it back to (0,0).
			AdventureCameraController.FIXED_PANNING = new float2(x, y);
		}
		
		[CommandDescription("Enables automatic camera zooming at given speeds")]
		void AutoZoom(float delta = 0)
		{
			// The zoom commands delegate to the camera debug controller; SetZoom takes a value
			// from 0 to 1.
			_cameraDebugController.SetAutoZoom(delta);
		}
		
		[CommandDescription("Set the camera zoom to given value between 0 and 1")]
		void SetZoom(float time = 0.5f)
		{
			_cameraDebugController.SetZoom(time);
		}

		[CommandDescription("Enables or disables billboarding all together")]
		void ToggleBillboarding()
		{
			// Flips a static flag on the renderer that affects every CartographyRenderer.
			CartographyRenderer.TurnOffAllBillboarding = !CartographyRenderer.TurnOffAllBillboarding;
		}
		
		[CommandDescription("Snaps camera to map entity or commander")]
		string MoveCameraTo(int id)
		{
			ICommanderState commanderState = _adventureFacade.Commanders.Get(id);
			IMapEntity mapEntity = _adventureFacade.MapEntities.Get(id);
			
			// Looks the id up as a commander first, so an id that matches both a commander and a
			// map entity moves the camera to the commander.
			Vector2Int? position = commanderState != null ? commanderState.Position :
				mapEntity != null ? mapEntity.Position :
				null;
			
			if (position == null)
			{
				return $"No such commander or map entity found";
			}
			
			_cameraController.SnapToPosition(_cartographyConverter.PointToWorld(position.Value.ToInt2(), -1));
			return "";
		}
		
		[CommandDescription("Prints the cameras current location")]
		string MoveCameraTo()
		{
			// Called with no arguments, this overload only reports the camera's tile position and
			// does not move the camera.
			var cameraPosition = _cartographyConverter.WorldToPoint(_cameraController.Position);
			return $"The camera is located at {cameraPosition.x} x {cameraPosition.y}";
		}

		[CommandDescription("Snaps camera to a given position")]
		void MoveCameraTo(int x, int y)
		{
			_cameraController.SnapToPosition(_cartographyConverter.PointToWorld(new int2(x, y), -1));
		}
		
		[CommandDescription("Moves the camera by given amount of tiles")]
		void MoveCameraBy(int x, int y)
		{
			// Converts the camera position to a tile, offsets it and snaps back. At tile (10,4),
			// arguments (3,-2) move the camera to (13,2).
			var cameraPosition = _cartographyConverter.WorldToPoint(_cameraController.Position);
			cameraPosition.x += x;
			cameraPosition.y += y;
			_cameraController.SnapToPosition(_cartographyConverter.PointToWorld(cameraPosition, -1));
		}
		
		/// <summary>
		/// Turns a flag into the word used in the cartography toggle messages.
		/// </summary>
		string GetEnabledString(bool e)
		{
			if (!e)
				return "disabled";
			return "enabled";
		}
		 
		[CommandDescription("Toggles the terrain (You need to redraw it using F5 for it to take effect")]
		string CartographyTerrain()
		{
			// Each cartography command flips one Enabled flag in the manifest settings and reports
			// the new value; no redraw is triggered from here.
			_cartographyManifest.Settings.Terrain.Enabled = !_cartographyManifest.Settings.Terrain.Enabled;
			return $"Cartography terrain {GetEnabledString(_cartographyManifest.Settings.Terrain.Enabled)}";
		}
		
		[CommandDescription("Toggles the water (You need to redraw it using F5 for it to take effect")]
		string CartographyWater()
		{
			_cartographyManifest.Settings.Water.Enabled = !_cartographyManifest.Settings.Water.Enabled;
			return $"Cartography water {GetEnabledString(_cartographyManifest.Settings.Water.Enabled)}";
		}
		
		[CommandDescription("Toggles the roads (You need to redraw it using F5 for it to take effect")]
		string CartographyRoads()
		{
			_cartographyManifest.Settings.Roads.Enabled = !_cartographyManifest.Settings.Roads.Enabled;
			return $"Cartography roads {GetEnabledString(_cartographyManifest.Settings.Roads.Enabled)}";
		}
		
		[CommandDescription("Toggles the tile brushes (You need to redraw it using F5 for it to take effect")]
		string CartographyTileBrush()
		{
			_cartographyManifest.Settings.TileBrush.Enabled = !_cartographyManifest.Settings.TileBrush.Enabled;
			return $"Cartography tile brushes {GetEnabledString(_cartographyManifest.Settings.TileBrush.Enabled)}";
		}
		
		[CommandDescription("Toggles the chunk brushes (You need to redraw it using F5 for it to take effect")]
		string CartographyChunkBrush()
		{
			_cartographyManifest.Settings.ChunkBrush.Enabled = !_cartographyManifest.Settings.ChunkBrush.Enabled;
			return $"Cartography chunk brushes {GetEnabledString(_cartographyManifest.Settings.ChunkBrush.Enabled)}";
		}
		
		[CommandDescription("Toggles the world brushes (You need to redraw it using F5 for it to take effect")]
		string CartographyWorldBrush()
		{
			_cartographyManifest.Settings.WorldBrush.Enabled = !_cartographyManifest.Settings.WorldBrush.Enabled;
			return $"Cartography world brushes {GetEnabledString(_cartographyManifest.Settings.WorldBrush.Enabled)}";
		}
		
		[CommandDescription("Toggles the lightmap")]
		string CartographyLightmap()
		{
			_cartographyManifest.Settings.Lightmap.Enabled = !_cartographyManifest.Settings.Lightmap.Enabled;
			return $"Cartography lightmap {GetEnabledString(_cartographyManifest.Settings.Lightmap.Enabled)}";
		}

		[CommandDescription("Toggles the decals")]
		string CartographyDecals()
		{
			_cartographyManifest.Settings.Decals.Enabled = !_cartographyManifest.Settings.Decals.Enabled;
			return $"Cartography decals {GetEnabledString(_cartographyManifest.Settings.Decals.Enabled)}";
		}
		
		[CommandDescription("Toggles the grid")]
		string CartographyGrid()
		{
			_cartographyManifest.Settings.Grid.Enabled = !_cartographyManifest.Settings.Grid.Enabled;
			return $"Cartography grid {GetEnabledString(_cartographyManifest.Settings.Grid.Enabled)}";
		}
		
		[CommandDescription("Runs all random events in order to make sure they're all working properly")]
		string RunAllRandomEvents()
		{
			// Counts failures; each event is sent even if earlier ones threw.
			int eventErrors = 0;
			var allRandomEvents = _randomEventsManager.GetAllRandomEvents();
			foreach (var randomEvent in allRandomEvents)
			{
				try
				{
					var randomEventCommandRequest = new RandomEventCommand.Request(new RandomEventReference {
						UniqueName = randomEvent.UniqueName
					}, _adventureFacade.Teams.LocalTeamInControlId, 0);
					// Skips request validation so each event runs regardless of current
					// conditions. Exceptions are caught per event and logged.
					_game.server.Commands.ProcessServerRequestWithoutValidation(randomEventCommandRequest);
				}
				catch (System.Exception err)
				{
					Debug.LogError($"Unable to execute random event with unique-name: {randomEvent.UniqueName}\n{err}");
					eventErrors++;
				}
			}
			// With 20 events and 3 failures, the message reports 17 successes and 3 failures.
			return eventErrors > 0 ? $"{allRandomEvents.Count() - eventErrors} random events have been executed successfully!\n{eventErrors} random events failed to execute." : $"All {allRandomEvents.Count()} random events have been executed successfully!";
		}
		
		[CommandDescription("Runs all random events of a faction in order to make sure they're all working properly")]
		string RunAllRandomEvents(FactionTypes faction)
		{
			int eventErrors = 0;
			// Same loop as the overload above, limited to the events of one faction.
			var allRandomEvents = _randomEventsManager.GetAllRandomEventsFromFaction(faction);
			foreach (var randomEvent in allRandomEvents)
			{
				try
				{
					var randomEventCommandRequest = new RandomEventCommand.Request(new RandomEventReference {
						UniqueName = randomEvent.UniqueName
					}, _adventureFacade.Teams.LocalTeamInControlId, 0);
					_game.server.Commands.ProcessServerRequestWithoutValidation(randomEventCommandRequest);
				}
				catch (System.Exception err)
				{
					Debug.LogError($"Unable to execute random event with unique-name: {randomEvent.UniqueName}\n{err}");
					eventErrors++;
				}
			}
			return eventErrors > 0 ? $"{allRandomEvents.Count() - eventErrors} random events have been executed successfully!\n{eventErrors} random events failed to execute." : $"All {allRandomEvents.Count()} random events have been executed successfully!";
		}
		
		[CommandDescription("Runs a random random event")]
		void RunRandomRandomEvents()
		{
			// Picks one event from the full list; only failures of the request itself are caught
			// and logged.
			var randomEvent = _randomEventsManager.GetAllRandomEvents().Random();
			try
			{
				var randomEventCommandRequest = new RandomEventCommand.Request(new RandomEventReference {
					UniqueName = randomEvent.UniqueName
				}, _adventureFacade.Teams.LocalTeamInControlId, 0);
				_game.server.Commands.ProcessServerRequestWithoutValidation(randomEventCommandRequest);
			}
			catch (System.Exception err)
			{
				Debug.LogError($"Unable to execute random event with unique-name: {randomEvent.UniqueName}\n{err}");
			}
		}
		
		[CommandDescription("Runs a random event in order to make sure it's all working properly")]
		void RunARandomEvent(string uniqueName)
		{
			// Runs one event chosen by its unique name, for the local team, without validation.
			try
			{
				var randomEventCommandRequest = new RandomEventCommand.Request(new RandomEventReference {
					UniqueName = uniqueName
				}, _adventureFacade.Teams.LocalTeamInControlId, 0);
				_game.server.Commands.ProcessServerRequestWithoutValidation(randomEventCommandRequest);
			}
			catch (System.Exception err)
			{
				Debug.LogError($"Unable to execute random event with unique-name: {uniqueName}\n{err}");
			}
		}

		[CommandDescription("Shows a tutorial of a specific enum type")]
		void ShowTutorial(TutorialType type)
		{
			_tutorialManager.ShowTutorial(type);
		}

		[CommandDescription("Lists all available tutorials")]
		string ListTutorials()
		{
			var allOfThem = string.Empty;
			// Lists every TutorialType value, one per line, each prefixed with a dash.
			foreach(var type in (TutorialType[]) System.Enum.GetValues(typeof(TutorialType)))
			{
				allOfThem += $"- {type}\n";
			}

			return allOfThem;
		}
		
		[CommandDescription("Displays the network statistics of this client")]
		string DisplayNetworkStatistics()
		{
			// Reports the client processor's round-trip statistics and total sent data in the
			// units written in the message.
			var average = _clientCommandProcessor.AverageRoundTripTime;
			var max = _clientCommandProcessor.MaximumRoundTripTime;
			var min = _clientCommandProcessor.MinimumRoundTripTime;
			var kb = _clientCommandProcessor.TotalSentKiloBytes;
			return $"Average Round Trip:{average}ms\nMax Round Trip:{max}ms\nMin Round Trip:{min}ms\nTotal Sent:{kb}kb";
		}	
		
		[CommandDescription("Resyncs the adventure state")]
		void ResyncState()
		{
			var clientBattleFacade = _game.client.Context.GetInstance<IClientBattleFacade>();
            // The second argument is true only during an active battle that is not a quick battle.
            // The faction type comes from the local team's faction index.
            _menuSystem.SyncAdventureState(true, clientBattleFacade.IsBattleActive && !clientBattleFacade.IsQuickBattle, _game, _networkLocation, _adventureFacade.MapSettings, _adventureFacade.Teams.LocalTeamInControl.FactionIndex.GetFactionTypeFromIndex());
		}

		[CommandDescription("Sets the given team game criteria variable to the given value")]
		void SetTeamGameCriteriaVariable(string variableName, int value)
		{
			SetTeamGameCriteriaVariable(variableName, value, _adventureFacade.Teams.LocalTeamInControlId);
		}

		[CommandDescription("Sets the given team game criteria variable to the given value")]
		void SetTeamGameCriteriaVariable(string variableName, int value, int teamId)
		{
			// The team id is sent as a string because the request identifies the variable owner by
			// text for the Team variable type.
			_game.server.Context.GetInstance<ICommandProcessor>()
				.SendRequest(new GameCriteriaVariableCommand.Request(
					variableName,
					GameCriteriaVariableType.Team,
					teamId.ToString(),
					GameCriteriaVariableOperator.Set,
					value));
		}
		
		[CommandDescription("Prints the music currently being played")]
        string Music()
        {
            return _musicManager.Log();
        }

        [CommandDescription("Changes the music in adventure")]
        string Music(string variableName)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric strings. On failure,
            // every MusicType name is listed.
            if (!System.Enum.TryParse(variableName, out MusicType type))
            {
                MusicType[] types = (MusicType[]) System.Enum.GetValues(typeof(MusicType));
                string typesString = string.Join("\n", types);
                return $"Could not find music {variableName}. Available music:\n{typesString}";
            }
            
            _musicManager.SetType(type, MusicImportance.PlayerInitiated, false);
            return $"Setting music to {type}";
        }
        
        [CommandDescription("Changes the music faction")]
        string MusicFaction(string factionName)
        {
            // Same parsing rule as for music types; on failure, all FactionTypes names are listed.
            if (!System.Enum.TryParse(factionName, out FactionTypes faction))
            {
                FactionTypes[] factions = (FactionTypes[]) System.Enum.GetValues(typeof(FactionTypes));
                string factionsString = string.Join("\n", factions);
                return $"Could not find faction {factionName}. Available factions are:\n{factionsString}";
            }
            
            _musicManager.SetFaction(faction);
            return $"Setting music faction to {faction}";
        }

        [CommandDescription("Plays a sound effect")]
        void SoundEffect(string soundEffect)
        {
            // Posts the given event name to the sound manager as is, with no check.
            _soundManager.PostEvent(soundEffect);
        }

        /// <summary>
        /// WaitForSeconds uses scaled game time, so a zero time scale holds the request. The XP
        /// request is built only after the wait.
        /// </summary>
        private IEnumerator delayedXpCommand(int id, int xp, float time)
		{
			yield return new WaitForSeconds(time);
			
			_game.server.Commands.ProcessServerRequest(new AddCommanderXPCommand.Request(id, xp,
				AddCommanderXPType.AddNewance, XpSource.Unknown));
		}
	}
}
