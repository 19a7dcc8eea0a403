/*
 * Highlights the troops in an assigned TroopHUD that relate to one essence type while the pointer
 * is over this element, and clears that highlight when the pointer leaves. With no HUD assigned,
 * hovering does nothing.
 */
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class EssenceShowRelatedTroops : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private EssenceType essencetype;
        [SerializeField] private TroopHUD troopHUD;
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (troopHUD != null)
            {
                troopHUD.HighlightTroopsBasedOnEssence(essencetype, true);
            }

        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (troopHUD != null)
            {
                troopHUD.HighlightTroopsBasedOnEssence(essencetype, false);
            }
        }
    }
}
