/*
 * Declares a pooled, selectable town list row bound to one map entity. It reports UI events
 * through a delegate carrying the entry, a TownListHUDEntryEvent and Unity's BaseEventData.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.Adventure.UI
{
    public interface ITownListHUDEntry : IPoolable, IUISelectableHolder
    {
        delegate void TownListHUDEntryEventHandler(ITownListHUDEntry entry, TownListHUDEntryEvent @event, BaseEventData eventData);
        
        /// <summary>
        /// This is a settable delegate property, so plain assignment replaces any previous handler.
        /// </summary>
        TownListHUDEntryEventHandler OnUIEvent { get; set; }
        IMapEntity Town { get; }
        void SetTown(IMapEntity entity);
        void RefreshStatus();
        bool IsBeingSieged { get; }
    }
}
