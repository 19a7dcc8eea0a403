using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// The colours and the main menu style button factories that menus build their buttons with.
    /// </summary>
    public interface IMenuFactory
    {
        IMenuColorCollection Color { get; }
        PlaceholderFactory<IUIButton> MainButton { get; }
        PlaceholderFactory<IUIButton> MainFoldoutButton { get; }
    }

    /// <summary>
    /// The colour each menu colour role is drawn with.
    /// </summary>
    public interface IMenuColorCollection
    {
        Color Get(MenuColor color);
    }

    /// <summary>
    /// Menu colours set in the inspector, one entry per role; a role without an entry is white.
    /// </summary>
    [Serializable]
    public class MenuColorCollection : IMenuColorCollection
    {
        [Serializable]
        public class Entry
        {
            public MenuColor Role;
            public Color Color = Color.white;
        }

        public List<Entry> Entries = new List<Entry>();

        public Color Get(MenuColor color)
        {
            Entry entry = Entries.FirstOrDefault(x => x.Role == color);
            return entry != null ? entry.Color : Color.white;
        }
    }
}
