/*
 * Names the two tutorial layouts and defines a serializable slide-show page made of an addressable
 * sprite and a description key.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SongsOfConquest.Client.Menu
{
    public enum TutorialLayout
    {
        SlideShow,
        Simple
    }

    [Serializable]
    public struct TutorialPage
    {
        public AssetReferenceT<Sprite> SpriteReference;
        public string DescriptionKey;
    }
}
