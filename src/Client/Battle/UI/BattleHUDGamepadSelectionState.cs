/*
 * Lists the states a gamepad selection in the battle HUD can be in: none, either wielder, or the
 * queue.
 */
using DG.Tweening;
using Fennelia.Grid;
using SongsOfConquest.Basic;
using SongsOfConquest.Client.Battle.Data;
using SongsOfConquest.Client.Command;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Sound;
using SongsOfConquest.Common.Bag;
using SongsOfConquest.Common.Effect;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.TimeBasedCommands;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;
using Fennelia.Sound;
using Fennelia.Utilities;
using Fennelia.Utilities.Logging;
using Fennelia.Utilities.Unity.Extensions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Battle.UI
{
    public enum BattleHUDGamepadSelectionState
    {
        /// <summary>
        /// Explicit values keep the numbers fixed if the members are reordered, and
        /// default(BattleHUDGamepadSelectionState) is None.
        /// </summary>
        None = 0,
        AttackingWielder = 1,
        DefendingWielder = 2,
        Queue = 3
    }
}
