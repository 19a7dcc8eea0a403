/*
 * Counts a team's marketplaces from the map entities, and shows the marketplace page as a panel
 * whose Show returns an Async that completes when the page is hidden, by its close button or by a
 * call to Hide.
 */
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    // How many marketplaces a team owns.
    public interface IMarketplaceSystem
    {
        int GetOwnedMarketPlaces(int teamId);
    }

    public class MarketplaceSystem : IMarketplaceSystem
    {
        private readonly IClientAdventureFacade _facade;

        public MarketplaceSystem(IClientAdventureFacade facade)
        {
            _facade = facade;
        }

        public int GetOwnedMarketPlaces(int teamId)
        {
            // Counts the entities the team owns that carry a marketplace component, enumerated
            // anew on each call; a team with none gives 0.
            return _facade.MapEntities.GetAllOwnedEntitiesWithComponent<IMarketplaceComponent>(teamId).Count();
        }
    }

    // The kingdom's marketplace page, open until it is hidden.
    public class MarketplaceMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _closeButton;

        private Async _async;

        public MarketplaceType Type { get; private set; }
        public int TeamId { get; private set; } = -1;

        private void Awake()
        {
            if (_closeButton != null)
            {
                _closeButton.OnClicked += Hide;
            }
        }

        public Async Show(MarketplaceType type, int teamId)
        {
            Type = type;
            TeamId = teamId;
            _async = new Async();
            gameObject.SetActive(true);
            return _async;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            // Completing only an open Async means a repeated Hide, or a Hide before any Show, just
            // deactivates the panel.
            if (_async != null && !_async.IsCompleted)
            {
                _async.Complete();
            }
        }
    }
}
