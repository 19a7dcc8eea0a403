/*
 * Declares a coop menu that is shown for a team id and returns an Async, with Hide and a
 * visibility query.
 */
using Fennelia.Utilities;
using Fennelia.Utilities.Pool;
using Fennelia.Utilities.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public interface ICoopMenu
    {
        Async Show(int teamId);
        void Hide();

        bool IsVisible { get; }
    }
}
