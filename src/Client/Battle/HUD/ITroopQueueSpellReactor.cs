/*
 * Defines a contract whose only requirement is a read-only integer TroopId. Callers can read which
 * troop an implementer is tied to without knowing its concrete type.
 */
using Fennelia.Cartography;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.Utilities.Unity.Extensions;
using Fennelia.Utilities.Pool;
using Fennelia.Utilities.UI;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Battle.Data;
using SongsOfConquest.Client.Basic;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.SolidCollectionExtensions;
using SongsOfConquest.Common.Bag;
using SongsOfConquest.Common.Bag.Spells;
using SongsOfConquest.Common.Battle.Data;
using SongsOfConquest.Common.Battle.EntityData;
using SongsOfConquest.Common.Effect;
using SongsOfConquest.Common.Gamestate.TimeBasedCommands;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Feats;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Battle.HUD
{
    public interface ITroopQueueSpellReactor
    {
        /// <summary>
        /// Has only a getter here, so implementers can store the value or compute it on each read.
        /// </summary>
        int TroopId { get; }
    }
}
