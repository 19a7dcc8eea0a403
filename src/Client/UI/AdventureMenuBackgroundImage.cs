/*
 * Swaps a UI image's sprite to the background for a faction. SetupImage converts the faction index
 * to a FactionTypes value, picks one of four sprites assigned in the Inspector, and writes it to
 * the target image.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class AdventureMenuBackgroundImage : MonoBehaviour
    {
        [SerializeField] 
        private UIImage _backgroundImage;
        [SerializeField] 
        private Sprite _arleonBackgroundSprite;
        [SerializeField] 
        private Sprite _lothBackgroundSprite;
        [SerializeField] 
        private Sprite _baryaBackgroundSprite;
        [SerializeField] 
        private Sprite _ranaBackgroundSprite;

        /// <summary>
        /// Keeps the sprite chosen by the last call to SetupImage. An index with no matching case
        /// leaves the earlier choice in place, and that sprite is applied again.
        /// </summary>
        private Sprite _backgroundSprite;

        public void SetupImage(int factionIndex)
        {
            var faction = factionIndex.GetFactionTypeFromIndex();

            switch (faction)
            {
                case FactionTypes.Arleon:
                    _backgroundSprite = _arleonBackgroundSprite;
                    break;
                case FactionTypes.Loth:
                    _backgroundSprite = _lothBackgroundSprite;
                    break;
                case FactionTypes.Barya:
                    _backgroundSprite = _baryaBackgroundSprite;
                    break;
                case FactionTypes.Rana:
                    _backgroundSprite = _ranaBackgroundSprite;
                    break;
                default:
                    Debug.LogWarning($"[AdventureMenuBackgroundImage] Could not find a background image for {faction}. Needs to be added to the script!. Path: {gameObject.GetScenePath()}");
                    break;
            }

            // A sprite slot left empty in the Inspector leaves the image unchanged.
            if (_backgroundSprite != null)
            {
                _backgroundImage.Sprite = _backgroundSprite;
            }
        }
    }
}
