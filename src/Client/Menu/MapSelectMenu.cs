/*
 * Opens the lobby's map picker. When a map is chosen, fetches its metadata, sends the map to the
 * lobby, hides itself and raises OnConfirm. No choice, or the cancel button, hides it and raises
 * OnCancel. A static helper builds the descriptive text for a map from its provider type and
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.Lobby;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    // The lobby's map picking page: open until the player confirms or cancels.
    public class MapSelectMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _confirmButton;
        [SerializeField] private UIButton _cancelButton;

        public event Action OnConfirm;
        public event Action OnCancel;

        /// <summary>
        /// Set on every Show; the confirm button is interactable only while this is true.
        /// </summary>
        public bool CanChangeMap { get; private set; }

        [Inject] private ILobbyMapSelectMenu _lobbyMapSelectMenu;
        [Inject] private IClientLobbyFacade _lobbyFacade;
        [Inject] private IAdventureMapProvider _mapProvider;
        [Inject] private NetworkLocation _networkLocation;

        private void Awake()
        {
            // Both buttons are optional. The lambdas read the events at click time, so handlers
            // subscribed after Awake are still called.
            if (_confirmButton != null)
            {
                _confirmButton.OnClicked += () => Close(OnConfirm);
            }

            if (_cancelButton != null)
            {
                _cancelButton.OnClicked += () => Close(OnCancel);
            }
        }

        // The map can only be changed from a lobby.
        public void Show(bool canChangeMap)
        {
            CanChangeMap = canChangeMap;
            if (_confirmButton != null)
            {
                _confirmButton.Interactable = canChangeMap;
            }

            gameObject.SetActive(true);
            // HandleMapChosen receives the picker's result once the picker completes.
            _lobbyMapSelectMenu.Show().Wait(HandleMapChosen);
        }

        // The picker's choice becomes the lobby's map; no choice goes back.
        private void HandleMapChosen(MapProviderData? map)
        {
            if (map == null)
            {
                Close(OnCancel);
                return;
            }

            // The lobby map is set only after the metadata arrives, and the menu closes right
            // after that. No starting locations are passed, and the last argument is true only
            // when this process is the server.
            _mapProvider.GetLevelMetadata(map).Wait(metadata =>
            {
                _lobbyFacade.Commands.SetNewMap(map, metadata, new List<MiniMapPreviewStartingLocation>(), _networkLocation == NetworkLocation.Server);
                Close(OnConfirm);
            });
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        // The text that describes a map: a warning for maps from outside the game, the map's
        // description, and its forced computer players and factions.
        public static string GetMapInfoText(MapProviderData mapData, MapFormat.AdventureMapMetadata metadata, ILocalizationHandler localization,
            IFactionLookup factionLookup)
        {
            string text = string.Empty;
            if (mapData.type != MapProviderType.Internal && mapData.type != MapProviderType.Local)
            {
                // For example, a map from any provider type other than Internal or Local starts
                // with the disclaimer line.
                text += localization.GetText("BugReporter/BugOrFeedback/Disclaimer").WarmStone() + '\n';
            }

            text += localization.GetText(metadata.Description) + '\n';
            if (metadata.ForcedAis.Length > 0)
            {
                // A newline with reduced line height gives a small gap before each section.
                text += "<line-height=30%>\n</line-height>";
                text += localization.GetText("Lobby/MapSelect/ForcedAIHeader").WarmStone() + '\n';
                text += localization.GetText("Lobby/MapSelect/ForcedAIDescription") + '\n';
            }

            if (metadata.ForcedFactions.Length > 0)
            {
                text += "<line-height=30%>\n</line-height>";
                text += localization.GetText("Lobby/MapSelect/ForcedFactions").WarmStone() + '\n';
                // Distinct keeps each faction once, so two forced slots of the same faction list
                // it only once.
                foreach (var forcedFaction in metadata.ForcedFactions.Select(x => x.Faction).Distinct())
                {
                    text += localization.GetText(factionLookup.GetFaction(forcedFaction.FactionIndex).NameKey) + '\n';
                }
            }

            return text;
        }

        /// <summary>
        /// The menu hides before the callback runs, so a callback that calls Show again leaves it
        /// visible.
        /// </summary>
        private void Close(Action callback)
        {
            Hide();
            callback?.Invoke();
        }
    }
}
