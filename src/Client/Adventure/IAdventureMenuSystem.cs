/*
 * Declares the calls that open menus, popups and notifications in the adventure scene. Methods
 * that return Async or Async<T> give the caller a handle to wait on, and a typed result to read
 * where there is one. The void methods return nothing to wait on. Several names are overloaded by
 * what identifies the target: an entity id, a tile position or a list of artifacts.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
	/// <summary>
	/// The adventure scene's menus and notifications, as the reactive menu system and the HUD call them.
	/// </summary>
	public interface IAdventureMenuSystem
	{
		void ShowLoseMenu(int teamId, string loseConditionText = "", string customText = "");
		void ShowWinMenu(AdventureGameResult payload);
		Async ShowRandomEventMenu(RandomEventResult randomEventResult);
		Async ShowOnlineClientMenu();
		void ShowNewRoundPopup(bool requireConfirm);
		void OpenDefenceMenu(IMapEntity mapEntity);
		/// <summary>
		/// The result type is a nullable SkillReference, so the caller must handle a result that
		/// carries no skill.
		/// </summary>
		Async<SkillReference?> ShowCommanderLevelUp(ITeamState team, ICommanderState commander, List<SkillReference> skills);
		/// <summary>
		/// This overload takes both commanders, their troop ids and the map format, before any
		/// battle result exists. It returns a bool.
		/// </summary>
		Async<bool> ShowBattleMenu(ICommanderState attackingCommander, int[] attackingTroopIds, ICommanderState defendingCommander, int[] defendingTroopIds, Common.Map.MapFormat mapFormat);
		Async ShowClaimMenu(IBattleResult result);
		/// <summary>
		/// This overload names the entity, the claiming commander and the claim actions directly,
		/// instead of taking a battle result.
		/// </summary>
		Async ShowClaimMenu(int mapEntityId, int claimingCommanderId, ClaimMapEntityAction[] claimActions);
		void HideBattleMenu();
		void ShowPurchaseWielderMenu(IMapEntity mapEntity);
		void HideAll();
		/// <summary>
		/// This overload takes a finished battle result rather than the two sides.
		/// </summary>
		Async<bool> ShowBattleMenu(IBattleResult result);
		/// <summary>
		/// The sound key defaults to null and the buff effect defaults to off.
		/// </summary>
		Async ShowWorldNotification(int entityId, int commanderId, string localizedHeader, string localizedBody, string localizedEffects, string soundKey = null, bool showBuffEffect = false);
		void ShowCenteredNotification(string key, params object[] parameters);
		void ShowCenteredNotificationHeavy(string key, params object[] parameters);
		/// <summary>
		/// Places the rewards by entity id. The overloads below place them by tile position or list
		/// artifacts only.
		/// </summary>
		void ShowRewardWorldNotification(int commanderId, int entityId, List<RuntimeRewardDataContainer> rewardDataContainers, string soundKey = null, bool showBuffEffect = false);
		void ShowPenaltyWorldNotification(int commanderId, int entityId, List<RuntimePenaltyDataContainer> penaltyDataContainers, string soundKey = null);
		void ShowRewardWorldNotification(int commanderId, Vector2Int rewardTilePos, List<RuntimeRewardDataContainer> rewardDataContainers);
		void ShowCommanderLevelUpNotification(int commanderId);
		void ShowPenaltyWorldNotification(int commanderId, Vector2Int rewardTilePos, List<RuntimePenaltyDataContainer> penaltyDataContainers);
		void ShowRewardWorldNotification(int commanderId, params ArtifactTypes[] artifacts);
		void ShowToggleSiegeWorldNotification(int entityId, MapEntityClaimState state, string soundKey = null);
		void ShowClaimedWorldNotification(OnMapEntityClaimedPayload claimPayload);
		void ShowPillageWorldNotification(OnBuildingPillagedPayload pillagedPayload, string soundKey = null);
		void ResetCameraFocus();
		void ShowEntitySiegeLootNotification(string notificationKey, int entityId);
		Async ShowDialogue(DialogueDefinition dialogue, DialogueInteractionPayload interactionPayload, CommanderReference interactingCommanderReference);
		Async<bool> ShowHostileJoinMenu(ICommanderState attackingCommander, ICommanderState defendingCommander, HostileJoinType type);
		void ShowMapEntityMiniMenu(int entityId);
		/// <summary>
		/// keepSelectionOnClose defaults to false.
		/// </summary>
		void ShowBuildMenu(int buildSiteId, bool keepSelectionOnClose = false);
		void HideBuildMenu();
	}
}
