/*
 * Fills one troop slot of the battle menu with the troop's portrait, tooltip, bold stack size and
 * garrison markers. The portrait loads asynchronously, and its flip and team color are applied
 * only in the completion callback, once the load is done. Each call sets every element on or off
 * explicitly, so a reused entry carries nothing over from its last troop.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Client.Adventure.UI;
using UnityEngine;
using TransformExtensions = SongsOfConquest.TransformExtensions;
using StringExtensions = SongsOfConquest.StringExtensions;

namespace SongsOfConquest.Client.Menu
{
    public class AdventureBattleMenuTroopEntry : MonoBehaviour
    {
        [SerializeField]
        private TroopPortraitBehavior _portraitBehavior;

        [SerializeField]
        private UITextMesh _amount;

        [SerializeField]
        private UIImage _tooltipArea;

        [SerializeField]
        private GameObject _unlockedContainer;

        [SerializeField]
        private GameObject _staticFrame;

        [SerializeField]
        private GameObject _defenceIcon;

        [SerializeField]
        private GameObject _defencePattern;

        /// <summary>
        /// Fetched once on the first SetTroop and cached. It must be set before the load callback
        /// uses it.
        /// </summary>
        private IUITransform _container;

        public void SetTroop(TroopReference troopRef, ITroopLookup troopLookup, int colorIndex, int size, AdventureTroopDetails troopDetails, bool isFlipped, bool isFromGarrison)
        {
            if (_container == null)
            {
                _container = GetComponent<IUITransform>();
            }

            // The unlocked content and the portrait are switched on and the static frame off,
            // replacing whatever state a previous use left.
            _unlockedContainer.SetActive(true);
            _portraitBehavior.gameObject.SetActive(true);

            _portraitBehavior.LoadTroop(troopLookup, troopRef, TroopReplacementMaterialType.MapEntity)
                .Wait(x =>
                {
                    _portraitBehavior.SetFlipped(isFlipped);
                    _container.SetTeamColorIndex(colorIndex);
                });

            _tooltipArea.SetDetails(troopDetails);
            _amount.text = size.ToString().Bold();
            _staticFrame.SetActive(false);

            // Garrison markers are turned on for garrison troops and off otherwise, since the
            // entry may be reused.
            if (isFromGarrison)
            {
                _defenceIcon.SetActive(true);
                _defencePattern.SetActive(true);
            }
            else
            {
                _defenceIcon.SetActive(false);
                _defencePattern.SetActive(false);
            }
        }
    }
}
