/*
 * Shows a kingdom-wide troop panel for one team. Show fills a pool with one town entry per owned
 * town that has troop incomes, then returns an Async. Hide closes the panel and completes that
 * Async. Closing is triggered by a click on the blocker behind the panel, or by a selection
 * bubbling up from any town entry. The pool is built during Zenject injection, so Show depends on
 * injection having run first.
 */
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using QFSW.QC;
using SongsOfConquest.Client.Adventure.State;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	public class KingdomTroopOverviewMenu : MonoBehaviour, IKingdomTroopOverviewMenu
	{
		[SerializeField] private KingdomTroopOverviewTownEntry _townEntryPrefab;
		[SerializeField] private Transform _townEntryParent;
		[SerializeField] private UIButton _uiBlocker;
		[SerializeField] private AutoScrollToSelected _autoScroller;
		[SerializeField] private UIImage _selectedImage;
		[SerializeField] private CanvasGroup _canvasGroup;
		
		[Inject] private DiContainer _container;
		[Inject] private IClientAdventureFacade _adventureFacade;
		[Inject] private IInputManager _inputManager;
		
		private SimpleGameObjectPool<KingdomTroopOverviewTownEntry>	_entryPool;
		private Async _async;
		
		// IKingdomTroopOverviewMenu: implementation
		public bool IsVisible => gameObject.activeSelf;
		
		// Unity events
		private void OnEnable()
		{
			// Subscribed only while enabled, so a blocker press is handled here only while the
			// menu object is active.
			_uiBlocker.OnDown += HandleUIBlockerClicked;
		}
		
		private void OnDisable()
		{
			_uiBlocker.OnDown -= HandleUIBlockerClicked;
		}

		[Inject]
		private void Initialize()
		{
			_entryPool = new SimpleGameObjectPool<KingdomTroopOverviewTownEntry>(_townEntryPrefab, _townEntryParent, _container);
		}
		
		private void OnDestroy()
		{
			// The null check covers a destroy that happens before injection has created the pool.
			_entryPool?.DespawnAll();
		}
		
		public Async Show(int teamId)
		{
			// A second Show while the first is still pending returns the same Async, so both
			// callers wait for one close instead of the list being rebuilt.
			if (_async != null && !_async.IsCompleted)
			{
				Debug.LogWarning("KingdomTroopOverviewMenu already open");
				return _async;
			}
			
			// Open
			gameObject.SetActive(true);
			_selectedImage.Active = true;
			_uiBlocker.gameObject.SetActive(true);
			_async = new Async();
			
			// Display all towns
			_entryPool.DespawnAll();
			Selectable firstSelectable = null;
			foreach (IMapEntity mapEntity in _adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(teamId))
			{
				// Skip towns without income
				ITownRecruitmentPoolComponent recruitmentPool = mapEntity.GetComponent<ITownRecruitmentPoolComponent>();
				// Towns whose recruitment pool lists no incomes get no entry.
				if (recruitmentPool.AllIncomes.Length == 0)
					continue;
				
				KingdomTroopOverviewTownEntry entry = _entryPool.Spawn();
				// Each new entry is moved to the top of the parent, so on screen the towns appear
				// in reverse iteration order. The first-iterated town, whose selectable is kept
				// below, ends up last.
				entry.transform.SetAsFirstSibling();
				entry.SetTown(mapEntity, out Selectable newFirstSelectable);
				entry.OnSelectedEntity += HandleEntrySelectedEntity;

				// Only the first town that yields a selectable supplies the controller focus
				// target; later ones are ignored.
				if (firstSelectable == null)
					firstSelectable = newFirstSelectable;
			}
			// Refreshed after every entry exists, so the auto scroller works on the rebuilt list.
			_autoScroller.Refresh();
			
			// Select
			if (_inputManager.CurrentInputMode == InputMode.Controller && firstSelectable != null)
				firstSelectable.Select();
			
			// Animate in
			KingdomEntityOverviewMenu.AnimateKingdomMenuIn(_canvasGroup);
			
			return _async;
		}
		
		public void Hide()
		{
			// Close
			gameObject.SetActive(false);
			_selectedImage.Active = false;
			_uiBlocker.gameObject.SetActive(false);
			if (_async != null)
			{
				// The field is cleared before Complete, so code reacting to completion sees no
				// pending Async, and a new Show builds a fresh one.
				Async oldAsync = _async;
				_async = null;
				oldAsync.Complete();
			}
		}
		
		// Events Handlers
		private void HandleEntrySelectedEntity()
		{
			Hide();
		}
		
		private void HandleUIBlockerClicked(IUIButton uiButton)
		{
			if (IsVisible)
				Hide();
		}
	}
}
