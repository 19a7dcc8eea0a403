/*
 * Asset that describes a loading screen's look: a background sprite for each faction, a pool of
 * default backgrounds, a tint, and flags for which parts of the screen appear. GetBackgroundImage
 * maps a faction to its sprite and draws from the default pool for RandomHuman.
 */
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    [CreateAssetMenu(fileName = "LoadingScreenDefinition", menuName = "Commanders/Loading/LoadingScreenDefinition")]
    public class LoadingScreenDefinition : ManifestableObject
    {
        [Header("Faction Backgrounds")]
        [SerializeField] private Sprite[] _defaultBackgrounds;
        [SerializeField] private Sprite _arleonBackground;
        [SerializeField] private Sprite _lothBackground;
        [SerializeField] private Sprite _baryaBackground;
        [SerializeField] private Sprite _ranaBackground;
        [SerializeField] public bool ShowLoadingSpinner = false;

        /// <summary>
        /// Four factions get their fixed sprite, which is null if it was not assigned in the
        /// inspector. Any faction other than those and RandomHuman logs a warning and returns null,
        /// so callers must handle null.
        /// </summary>
        public Sprite GetBackgroundImage(FactionTypes faction)
        {
            switch (faction)
            {
                case FactionTypes.Arleon:
                    return _arleonBackground;
                case FactionTypes.Loth:
                    return _lothBackground;
                case FactionTypes.Barya:
                    return _baryaBackground;
                case FactionTypes.Rana:
                    return _ranaBackground;
                case FactionTypes.RandomHuman:
                    return GetRandomBackground();
                default:
                    Debug.LogWarning($"Did not find a loading screen background for {faction}.");
                    return null;
            }
        }

        /// <summary>
        /// A null or empty pool returns null before Random is called on it.
        /// </summary>
        private Sprite GetRandomBackground()
        {
            if (_defaultBackgrounds == null)
                return null;

            if (_defaultBackgrounds.Length == 0)
                return null;

            return _defaultBackgrounds.Random();
        }
        
        /// <summary>
        /// This header groups the following fields in the inspector, even though they come after
        /// the methods in the source.
        /// </summary>
        [Header("General Settings")]
        [SerializeField] public Color Color = Color.white;

        [SerializeField] public bool ShowTopDecoration = true;
        [SerializeField] public bool ShowBottomDecoration = true;
        [SerializeField] public bool ShowTopInfo = true;
        [SerializeField] public bool ShowLoadingBar = true;
        [SerializeField] public bool ShowTips = true; 
    }
}
