using System;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
    /// <summary>
    /// The map shown behind the main menu. No map asset is loaded here, so it is the empty map
    /// the scene's cartography context sets up, of that context's size.
    /// </summary>
    public class MainMenuMapProvider
    {
        public MainMenuMapProvider(ICartographyConverter converter)
        {
            Size = converter.WorldSize;
        }

        public int2 Size { get; }
    }

    /// <summary>
    /// The map entities of the main menu map, ready to be shown. The empty menu map has none.
    /// </summary>
    public class MainMenuMapEntityCache
    {
    }

    /// <summary>
    /// Holds the views of the main menu map's entities under one root object, which lives as long
    /// as the scene. The empty menu map puts no views under it.
    /// </summary>
    public class MainMenuMapEntityViewManager : IInitializable, IDisposable
    {
        public Transform Root { get; private set; }

        public void Initialize()
        {
            Root = new GameObject("MainMenuMapEntities").transform;
        }

        public void Dispose()
        {
            if (Root != null)
            {
                UnityEngine.Object.Destroy(Root.gameObject);
            }
        }
    }

    /// <summary>
    /// Plays the ambient sounds of the main menu map's entities; the empty menu map has no
    /// entities, so there is nothing to play.
    /// </summary>
    public class MainMenuMapEntityAmbientSoundManager
    {
    }
}
