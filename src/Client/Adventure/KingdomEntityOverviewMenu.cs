/*
 * Opens and closes the kingdom overview. Show fills a pooled list of category rows for one team:
 * one row per owned entity that has an ITownRecruitmentPoolComponent, holding that entity's
 * enabled children. A final claimed row then collects whatever owned, visible and enabled entities
 * remain. Show returns an Async that Hide completes, so callers can wait for the menu to close.
 * Hide runs when a row reports an entity selection or when the blocker is pressed. A second Show
 * while the first Async is still pending returns that same Async and changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class KingdomEntityOverviewMenu : MonoBehaviour, IKingdomEntityOverviewMenu
    {
        [SerializeField]
        private KingdomEntityOverviewCategoryEntry _townEntryPrefab;
        [SerializeField]
        private Transform _townEntryParent;
        [SerializeField]
        private UIButton _uiBlocker;
        [SerializeField]
        private AutoScrollToSelected _autoScroller;
        [SerializeField]
        private UIImage _selectedImage;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [Inject]
        private DiContainer _container;
        [Inject]
        private IClientAdventureFacade _adventureFacade;
        [Inject]
        private IInputManager _inputManager;

        /// <summary>
        /// Pool of category rows, created in Initialize after injection.
        /// </summary>
        private SimpleGameObjectPool<KingdomEntityOverviewCategoryEntry> _entryPool;

        /// <summary>
        /// Pending result of the current opening; it is null once Hide has completed it.
        /// </summary>
        private Async _async;

        private void OnEnable()
        {
            _uiBlocker.OnDown += HandleUIBlockerClicked;
        }

        private void OnDisable()
        {
            _uiBlocker.OnDown -= HandleUIBlockerClicked;
        }

        [Inject]
        private void Initialize()
        {
            _entryPool = new SimpleGameObjectPool<KingdomEntityOverviewCategoryEntry>(_townEntryPrefab, _townEntryParent, _container);
        }

        private void OnDestroy()
        {
            _entryPool?.DespawnAll();
        }

        public bool IsVisible => gameObject.activeSelf;

        public Async Show(int teamId)
        {
            if(_async != null)
            {
                if (_async.IsCompleted == false)
                {
                    Debug.LogWarning("KingdomEntityOverviewMenu already open");
                    return _async;
                }
            }

            gameObject.SetActive(true);
            _selectedImage.Active = true;
            _uiBlocker.gameObject.SetActive(true);

            _async = new Async();
            // Clears rows left from the previous opening.
            _entryPool.DespawnAll();

            var ownedTowerEntities = _adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(teamId);
            Selectable firstSelectable = null;

            // Candidates for the claimed row. Towns and their children are removed from this list
            // as they are placed.
            var ownedEntities = _adventureFacade.MapEntities.GetAllOwnedEntities(teamId).Where(x => x.IsVisibleInGame && x.IsEnabled).ToList();

            foreach (var towerEntity in ownedTowerEntities)
            {
                var entry = _entryPool.Spawn();
                // Town rows keep the order in which the towns are returned, and the claimed row is
                // appended after them.
                entry.transform.SetAsLastSibling();

                ownedEntities.Remove(towerEntity);
                // Children are filtered by IsEnabled only, unlike ownedEntities, so a child that
                // is not visible in game still counts under its town.
                var childEntities = _adventureFacade.MapEntities.GetChildEntities(towerEntity.Id).Where(x => x.IsEnabled).ToArray();

                foreach (var item in childEntities)
                {
                    ownedEntities.Remove(item);
                }

                entry.SetCategory(towerEntity, childEntities, out var firstSelectableFromEntry);
                // Subscribed again on every Show; the row's OnDisable clears it between openings.
                entry.OnSelectedEntity += HandleEntrySelectedEntity;

                if(firstSelectable == null)
                {
                    firstSelectable = firstSelectableFromEntry;
                }
            }

            // if there's anything left, add "claimed" category
            if(ownedEntities.Count > 0)
            {
                var entry = _entryPool.Spawn();
                entry.transform.SetAsLastSibling();
                entry.SetCategory(null, ownedEntities, out var firstSelectableFromEntry);
                entry.OnSelectedEntity += HandleEntrySelectedEntity;

                if (firstSelectable == null)
                {
                    firstSelectable = firstSelectableFromEntry;
                }
            }

            // Runs once every row is in place.
            _autoScroller.Refresh();

            // Only non-pointer input gets an initial focus here.
            if(_inputManager.CurrentInputMode != InputMode.Pointer && firstSelectable != null)
            {
                firstSelectable.Select();
            }

            AnimateKingdomMenuIn(_canvasGroup);

            return _async;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            _selectedImage.Active = false;
            _uiBlocker.gameObject.SetActive(false);

            if (_async != null)
            {
                // The field is cleared before Complete, so any code run by completion that calls
                // Show finds no pending Async and opens afresh.
                var async = _async;
                _async = null;
                async.Complete();
            }
        }

        private void HandleEntrySelectedEntity()
        {
            Hide();
        }

        private void HandleUIBlockerClicked(IUIButton button)
        {
            // IsVisible reads activeSelf, so a press while already hidden does nothing.
            if (IsVisible)
            {
                Hide();
            }
        }

        /// <summary>
        /// Starts the group at 95% scale and zero alpha, then uses DOTween to bring both to full
        /// over 0.15 seconds. It takes any CanvasGroup and touches no instance state.
        /// </summary>
        public static void AnimateKingdomMenuIn(CanvasGroup canvasGroup)
        {
            canvasGroup.transform.localScale = Vector3.one * 0.95f;
            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, 0.15f);
            canvasGroup.transform.DOScale(1f, 0.15f);
        }
    }
}
