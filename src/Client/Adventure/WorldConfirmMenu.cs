/*
 * Shows a yes/no prompt on the map and reports the player's answer through an Async.
 * ShowMenuAtPoint fills the header, body and cost texts, shows the container and keeps a new
 * pending Async. Either button calls HideMenu. HideMenu hides the container and completes that
 * Async with (true, 0) for confirm or (false, 1) for cancel. The pending Async field is the only
 * state shared between the two calls.
 */
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Yes/no prompt on the map with the cost of saying yes. The confirm button is index 0 and the
    /// cancel button index 1.
    /// </summary>
    public class WorldConfirmMenu : MonoBehaviour, IWorldConfirmMenu
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _bodyText;
        [SerializeField] private UITextMesh _costText;
        [SerializeField] private UIButton _confirmButton;
        [SerializeField] private UIButton _cancelButton;

        [Inject] private ILocalizationHandler _localizationHandler;

        private Async<(bool confirmed, int buttonIndex)> _async;

        private void Awake()
        {
            _container.gameObject.SetActive(false);
            _confirmButton.OnClicked += () => HideMenu(true);
            _cancelButton.OnClicked += () => HideMenu(false);
        }

        public Async<(bool confirmed, int buttonIndex)> ShowMenuAtPoint(string header, string body, Cost cost)
        {
            _headerText.Text = header;
            _bodyText.Text = body;
            // A null cost, or one whose entries are all zero, hides the cost line. With gold 0 and
            // wood 5, only the wood amount is listed, each entry through its localized
            // "Resources/<type>/Amount" text, joined by spaces.
            bool hasCost = cost != null && cost.CostEntries.Any(x => x.Amount != 0);
            _costText.Active = hasCost;
            _costText.Text = hasCost
                ? string.Join(" ", cost.SortedCostEntries.Where(x => x.Amount != 0).Select(x => _localizationHandler.GetText("Resources/" + x.Type + "/Amount", x.Amount)))
                : string.Empty;
            _container.gameObject.SetActive(true);
            _async = new Async<(bool confirmed, int buttonIndex)>();
            return _async;
        }

        public void HideMenu(bool confirm)
        {
            _container.gameObject.SetActive(false);
            if (_async == null)
            {
                return;
            }

            // The field is cleared before Complete runs, so a second click, or a HideMenu call
            // made from a completion handler, finds null and returns. The Async therefore
            // completes at most once.
            var async = _async;
            _async = null;
            async.Complete((confirm, confirm ? 0 : 1));
        }
    }
}
