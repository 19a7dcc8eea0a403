/*
 * Declares a poolable HUD entry for one queued troop. SetTroop fills it with a team color index,
 * troop state, troop lookup and queue data. Callback properties report selection and hover back to
 * the owner.
 */
using System;
using SongsOfConquest.Client.UI;
using UnityEngine;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Battle.HUD
{
    public interface IQueueHUDEntry : IPoolable
    {
        /// <summary>
        /// isFlipped defaults to false, so only callers that pass true get a flipped entry.
        /// </summary>
        void SetTroop(
            int teamColorIndex,
            IBattleTroopState troopState,
            ITroopLookup troopLookup,
            QueuedTroop queuedTroop,
            bool isLast,
            bool isFlipped = false);
        void SetHighlight(bool active);

        QueuedTroop Troop { get; }

        void RefreshTroop();

        GameObject Container { get; }

        Action OnSelected { get; set; }
        Action<int> OnHoverTroopBegin { get; set; }

        Action<int> OnHoverTroopEnd { get; set; }
        Action<int> OnHoverHighlightEnter { get; set; }
        Action<int> OnHoverHighlightExit { get; set; }
        void SetParents(Transform activeParent, Transform inactiveParent);
    }
}
