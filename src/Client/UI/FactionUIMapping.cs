using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    // The faction variants of the interface's art: for each faction, the sprite that replaces a
    // sprite of a given name. Empty until the art is registered.
    public class FactionUIMapping
    {
        private readonly Dictionary<(int Faction, string Name), Sprite> _sprites = new Dictionary<(int Faction, string Name), Sprite>();

        public static FactionUIMapping Instance { get; } = new FactionUIMapping();

        public void Register(int faction, string spriteName, Sprite sprite)
        {
            _sprites[(faction, spriteName)] = sprite;
        }

        public Async<Sprite> GetFactionSprite(int faction, string spriteName)
        {
            _sprites.TryGetValue((faction, spriteName), out Sprite sprite);
            return Async<Sprite>.MakePrecompleted(sprite);
        }

        public Async<List<Sprite>> GetAllFactionSprites(int faction)
        {
            return Async<List<Sprite>>.MakePrecompleted(_sprites.Where(entry => entry.Key.Faction == faction).Select(entry => entry.Value).ToList());
        }
    }

    public static class AutoScrollToSelectedExtensions
    {
        // Selects the selectable, which scrolls the list to it.
        public static void ForceFocusOn(this AutoScrollToSelected autoScroll, UnityEngine.UI.Selectable selectable, bool instant = false)
        {
            if (autoScroll == null || selectable == null)
            {
                return;
            }

            autoScroll.Refresh();
            selectable.Select();
        }
    }
}
