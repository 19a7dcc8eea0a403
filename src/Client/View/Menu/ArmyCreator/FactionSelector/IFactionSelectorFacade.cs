/*
 * A poolable faction selector menu with attacker, defender and online layouts. OnFactionSelected
 * is a settable callback that receives an int.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using System;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector
{
    public interface IFactionSelectorFacade : IMenu, IPoolable
    {
        Action<int> OnFactionSelected { get; set; }

        void UpdateLayout(FactionSelectorLayout layout);
    }

    public enum FactionSelectorLayout
    {
        Attacker,
        Defender,
        Online
    }
}
