/*
 * Displays one troop stack without interaction. SetTroop writes the stack size as text, loads the
 * portrait through the troop lookup and gives the tooltip image the details the adventure facade
 * returns for that troop reference.
 */
using Fennelia.Core;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class NonInteractableTroopMenuEntry : MonoBehaviour
    {
        [SerializeField] private TroopPortraitBehavior _troopPortraitBehavior;
        [SerializeField] private UITextMesh _amountText;
        [SerializeField] private UIImage _tooltipImage;

        [Inject] private ITroopLookup _lookup;
        [Inject] private IClientAdventureFacade _adventureFacade;

        public void SetTroop(TroopReference troopReference)
        {
            _amountText.Text = troopReference.Size.ToString();
            _troopPortraitBehavior.LoadTroop(_lookup, troopReference);

            _tooltipImage.SetDetails(_adventureFacade.Troops.GetDetails(troopReference));
        }
    }
}
