/*
 * A player menu that builds one pooled row per non-neutral team when it is injected. On each Show
 * it reorders and activates those rows: the viewer's partnership comes first under an ally header,
 * and everyone else follows under an enemy header. Show returns an Async that stays pending until
 * Hide completes it. Hide is reached through the Cancel input, a press on the blocker behind the
 * menu, or an outside call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bitwave.Platform;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventurePlayerMenu : MonoBehaviour, IAdventurePlayerMenu
    {
        [SerializeField] 
        private AdventurePlayerMenuEntry playerMenuEntryPrefab;
        [SerializeField]
        private UIButton _uiBlocker;
        [SerializeField]
        private AutoScrollToSelected _autoScroller;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private SendResourcePopup _sendResourcePopup;
        [SerializeField]
        private GameObject _allyHeader;
        [SerializeField]
        private GameObject _enemyHeader;
        
        [Inject] private DiContainer _container;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;
        [Inject] private IInputManager _inputManager;
        
        private Async _async;
        private int _currentTeamId;
        private SimpleGameObjectPool<AdventurePlayerMenuEntry> _entryPool;
        
        private void OnEnable()
        {
            // The blocker is only listened to while the menu is enabled.
            _uiBlocker.OnDown += HandleUIBlockerClicked;
        }

        private void OnDisable()
        {
            _uiBlocker.OnDown -= HandleUIBlockerClicked;
        }

        /// <summary>
        /// Zenject calls this after field injection, which matters because it reads
        /// _adventureFacade.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            Hide();
            _entryPool = new SimpleGameObjectPool<AdventurePlayerMenuEntry>(playerMenuEntryPrefab, playerMenuEntryPrefab.transform.parent, _container);
            // The prefab sits under the same parent as the spawned rows, so it is hidden to keep
            // it out of the list.
            playerMenuEntryPrefab.gameObject.SetActive(false);
                
            for (int i = 0; i < _adventureFacade.Teams.All.Length; i++)
            {
                ITeamState teamState = _adventureFacade.Teams.All[i];
                if (teamState.GetIsNeutral())
                {
                    continue;
                }
                AdventurePlayerMenuEntry entry = _entryPool.Spawn();
                entry.SetTeam(teamState);
            }
        }

        public Async Show(int teamId)
        {
            // Opening again while the Async is still pending returns that same Async instead of
            // rebuilding the menu.
            if (_async != null && !_async.IsCompleted)
            {
                Debug.LogWarning("Coop menu is already open");
                return _async;
            }
            gameObject.SetActive(true);
            _uiBlocker.gameObject.SetActive(true);
            
            _async = new Async();

            _currentTeamId = teamId;
            _inputManager.AddInputCallback(InputLevel.AdventureMenu, InputActions.UI.Cancel, Hide);

            IPartnershipState partnership =
                _adventureFacade.Teams.GetPartnershipByTeamId(teamId);
            // Both headers appear only when the viewer's partnership has more than one team. A
            // solo viewer gets an ungrouped list.
            _allyHeader.gameObject.SetActive(partnership.TeamsInPartnership.Length > 1);
            _enemyHeader.gameObject.SetActive(partnership.TeamsInPartnership.Length > 1);
            
            _allyHeader.transform.SetSiblingIndex(0);
            // The sort puts the viewer's partners first (true sorts before false when descending),
            // then orders by partnership Id, then by team Id. For example, with the viewer in
            // {1,3} and teams 0 and 2 in partnership 0, the order is 1, 3, 0, 2.
            IList<AdventurePlayerMenuEntry> all = _entryPool.ActiveEntries
                .OrderByDescending(x => partnership.TeamsInPartnership.Contains(x.Team.Id))
                .ThenBy(x=>_adventureFacade.Teams.GetPartnershipByTeamId(x.Team.Id).Id)
                .ThenBy(x => x.Team.Id).ToList();
            // Starts at 1 because the ally header takes sibling slot 0.
            int index = 1;
            // While true, the enemy header has not been placed yet; the first non-ally entry puts
            // it just before itself. For the order 1, 3, 0, 2 the slots are: ally header 0, team 1
            // at 1, team 3 at 2, enemy header 3, team 0 at 4, team 2 at 5.
            bool skippedAllies = partnership.TeamsInPartnership.Length > 1;
            foreach (AdventurePlayerMenuEntry entry in all)
            {
                entry.RefreshInteractable();
                entry.gameObject.SetActive(true);
                if (skippedAllies && !partnership.TeamsInPartnership.Contains(entry.Team.Id))
                {
                    _enemyHeader.transform.SetSiblingIndex(index);
                    index++;
                    skippedAllies = false;
                }
                entry.transform.SetSiblingIndex(index);
                index++;
            }

            // Focuses the first row that exposes a usable control. Rows that return null are
            // skipped.
            foreach (AdventurePlayerMenuEntry entry in all)
            {
                if (entry.Selectable != null)
                {
                    entry.Selectable.Select();
                    break;
                }
            }

            KingdomEntityOverviewMenu.AnimateKingdomMenuIn(_canvasGroup);
            _autoScroller.Refresh();
            return _async;
        }

        public void Hide()
        {
            // Closing the menu also closes any open send-resource popup.
            _sendResourcePopup.Hide();
            _inputManager.Unregister(this);
            gameObject.SetActive(false);
            _uiBlocker.gameObject.SetActive(false);

            if (_async != null)
            {
                // The field is cleared before Complete, so code that runs on completion and calls
                // Show again sees the menu as closed.
                Async async = _async;
                _async = null;
                async.Complete();
            }
        }

        private void HandleUIBlockerClicked(IUIButton uiButton)
        {
            Hide();
        }
    }
}
