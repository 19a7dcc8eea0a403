/*
 * Declares the adventure notification calls. They show penalties, rewards, claims, pillages, siege
 * changes, siege loot, level-ups and keyed text notifications, tied to a commander, an entity, the
 * cursor, the screen centre or a given screen position.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureNotification
    {
        /// <summary>
        /// The entity here is identified by a Vector2Int, while most other methods take an int
        /// entity id.
        /// </summary>
        void ShowPenalty(int commanderId, Vector2Int entityId, List<RuntimePenaltyDataContainer> penaltyDataContainers);
        void ShowReward(int commanderId, Vector2Int entityId, List<RuntimeRewardDataContainer> rewardDataContainers);
        /// <summary>
        /// This params overload accepts any number of artifacts, including none, without building a
        /// list.
        /// </summary>
        void ShowReward(int commanderId, params ArtifactTypes[] artifact);
        void ShowClaimNotification(OnMapEntityClaimedPayload claimPayload);
        void ShowPillageNotification(OnBuildingPillagedPayload pillagedPayload);
        void ShowEntityNotification(string notificationKey, int entityId);
        /// <summary>
        /// Extra values are passed as params object[] next to the notification key.
        /// </summary>
        void ShowCommanderNotification(string notificationKey, int commanderId, params object[] translationParameters);
        void ShowCursorNotification(string notificationKey);
        void ShowSiegeChangeNotification(int entityId, MapEntityClaimState state);
        void ShowClaimNotificationWithResources(int entityId, ClaimMapEntityAction selectedAction, SongsOfConquest.Common.Entities.Adventure.IncomeGeneratorLevelDefinition incomeGenerator);
        void ShowEntitySiegeLootNotification(string notificationKey, int entityId);
        /// <summary>
        /// The parameters argument defaults to null, so implementations must accept a missing
        /// array. The heavy variant below has the same shape.
        /// </summary>
        void ShowCenteredNotification(string notificationKey, object[] parameters = null);
        void ShowCenteredNotificationHeavy(string notificationKey, object[] parameters = null);
        void ShowLevelUpNotification(int commanderId);
        /// <summary>
        /// Unlike the other methods, this one takes a screen position Vector3 rather than an id.
        /// </summary>
        void ShowSimpleNotification(string key, Vector3 screenPosition);
    }
}
