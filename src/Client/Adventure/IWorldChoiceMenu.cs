/*
 * Declares a choice menu with two entry points. One is built from button labels and one from
 * reward and penalty lists, and both resolve to a pair of indices. The menu can be force-closed.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Penalties;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IWorldChoiceMenu
    {
        /// <summary>
        /// The result pairs the selected index with a separate data index.
        /// </summary>
        Async<(int selectedIndex, int dataIndex)> ShowMenu(ICommanderState commanderState, string header, string body, List<string> buttons);
        /// <summary>
        /// This variant takes a commander id instead of a commander state, and names its second
        /// tuple element buttonIndex.
        /// </summary>
        Async<(int selectedIndex, int buttonIndex)> ShowMenuAtPoint(
            int commanderId,
            string header,
            string body,
            List<RuntimeRewardDataContainer> rewards,
            List<RuntimePenaltyDataContainer> penalties);
        void ForceClose();
    }
}
