/*
 * Builds the troop-purchase list for a recruitment pool that belongs to a commander or a building,
 * filling a container with pooled entry views. Setup works out the owning team, whether the pool's
 * entity is dormant, and whether the pool is a rally point. For a rally point it fills a dropdown
 * with eligible owned towns and pushes the chosen town to both the component and the command
 * layer. Refresh clears the old entries, then picks either a wide full-faction-roster layout or a
 * narrow layout built from the pool's own entries. Entries come from one of two pools depending on
 * whether the troop is being produced, and spacer objects fill the gaps where no renowned variant
 * exists. Clear removes the rally point subscription that Setup adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using QFSW.QC;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	public class PurchaseTroopsTab : MonoBehaviour
	{
		/// <summary>
		/// Parent of every pooled entry and every spacer, so the order of its children is the
		/// display order.
		/// </summary>
		[SerializeField] private UITransform _troopContainer;
		/// <summary>
		/// Entries for troops the pool is currently producing use this prefab; all other troops use
		/// _inactiveEntryPrefab.
		/// </summary>
		[SerializeField] private GameObject _activeEntryPrefab;
		[SerializeField] private GameObject _inactiveEntryPrefab;
		[Header("Layout")]
		[SerializeField] private float _wideLayout = 0;
		[SerializeField] private float _narrowLayout = 0;

		[Header("Non prefab references")]
		[SerializeField] private RectTransform _topContainer = null;

		[SerializeField] private UITextMeshDropdown _townChooser = null;
		
		[Header("No troop state -- Rally point")]
		[SerializeField] private GameObject _noTroops = null;

		[Inject] private IClientAdventureFacade _adventureFacade;
		[Inject] private DiContainer _container;
		[Inject] private IFactionLookup _factionLookup;
		[Inject] private ILocalizationHandler _localizationHandler;

		/// <summary>
		/// Entries built by the latest Refresh; RecalculateValuesForExistingEntries walks this
		/// list.
		/// </summary>
		private List<IPurchaseTroopsEntry> _currentEntries    = new List<IPurchaseTroopsEntry>();
		/// <summary>
		/// Spacers are plain GameObjects, not pooled, so ClearEntries destroys them instead of
		/// recycling them.
		/// </summary>
		private List<GameObject>           _noUpgradeplaceholders = new List<GameObject>();
		/// <summary>
		/// Runs parallel to the dropdown options: option index i selects the town id at index i.
		/// </summary>
		private List<int> _townIdsForRallyPointTownChooser = new List<int>();
		
		private SimplePool<IPurchaseTroopsEntry> _purchaseActiveEntryPool   = null;
		private SimplePool<IPurchaseTroopsEntry> _purchaseInactiveEntryPool = null;
		
		private int        _parentId;
		private TroopParentType _parentType;
		private int                             _teamId;
		private int _teamColorIndex;
		/// <summary>
		/// True only when the pool entity's claim status is Dormant; it is false when the entity
		/// has no claimable component.
		/// </summary>
		private bool        _isOccupied     = false;
		private Transform _loreNode = null;
		private IRecruitmentPoolComponent _recruitmentPool = null;
		/// <summary>
		/// Also tells Clear whether there is a rally point subscription to remove.
		/// </summary>
		private bool _hasRallyRecruitmentPool = false; 

		private void Awake()
		{
			if (_townChooser != null)
			{
				_townChooser.OnDropdownValueChanged += HandleTownChosen;
			}
		}
		
		private void OnDestroy()
		{
			if (_townChooser != null)
			{
				_townChooser.OnDropdownValueChanged -= HandleTownChosen;
			}
		}

		/// <summary>
		/// Precondition: _recruitmentPool is a rally point pool and the list holds the current
		/// dropdown index. The selection is applied locally first and then issued as a command
		/// under the rally point entity's id.
		/// </summary>
		private void HandleTownChosen()
		{
			var selectedTownRecruitmentPool = _adventureFacade.MapEntities
				.Get(_townIdsForRallyPointTownChooser[_townChooser.DropdownValue]).GetComponent<ITownRecruitmentPoolComponent>();
			
			((IRallyPointRecruitmentPoolComponent)_recruitmentPool).SetTownSelection(selectedTownRecruitmentPool);
			
			_adventureFacade.Commands.SetRallyPointTownSelection(_recruitmentPool.MapEntity.Id, _townIdsForRallyPointTownChooser[_townChooser.DropdownValue]);
		}

		/// <summary>
		/// The two pools are created on the first call only and reused by every later Setup.
		/// </summary>
		public void Setup(IRecruitmentPoolComponent recruitmentPool, int parentId, TroopParentType troopParentType)
		{
			if (_purchaseActiveEntryPool == null)
			{
				_purchaseActiveEntryPool = new SimplePool<IPurchaseTroopsEntry>
				(
					() => PoolCreator(_activeEntryPrefab),
					8,
					true,
					PoolActivator,
					PoolDeactivator,
					PoolDestructor
				);
			}

			if (_purchaseInactiveEntryPool == null)
			{
				_purchaseInactiveEntryPool = new SimplePool<IPurchaseTroopsEntry>
				(
					() => PoolCreator(_inactiveEntryPrefab),
					8,
					true,
					PoolActivator,
					PoolDeactivator,
					PoolDestructor
				);
			}

			_townIdsForRallyPointTownChooser.Clear();
			_recruitmentPool = recruitmentPool;
			_parentId = parentId;
			_parentType = troopParentType;
			
			// Reset on every Setup, because Refresh returns early while this object is active.
			_noTroops.SetActive(false);

			// The team is the commander's team or, for a building, the team that claimed the
			// pool's entity.
			switch (_parentType)
			{
				case TroopParentType.Commander:
					_teamId = _adventureFacade.Commanders.Get(_parentId).TeamId;
					break;
				case TroopParentType.Building:
					var claimable = _recruitmentPool.MapEntity.GetComponent<IClaimableComponent>();
					_teamId     = claimable.ClaimedTeamId;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			_teamColorIndex = _adventureFacade.Teams.Get(_teamId).Color;
			
			_isOccupied = _recruitmentPool.MapEntity.GetComponent<IClaimableComponent>()?.Status == MapEntityClaimState.Dormant;
			
			_hasRallyRecruitmentPool = _recruitmentPool.MapEntity.HasComponent<IRallyPointRecruitmentPoolComponent>();
			if (_townChooser != null)
			{
				_townChooser.gameObject.SetActive(_hasRallyRecruitmentPool);
			}
			if (_hasRallyRecruitmentPool)
			{
				SetUpForRallyPoint(_recruitmentPool as IRallyPointRecruitmentPoolComponent);
			}
			else
			{
				Refresh();
			}
		}

		private void SetUpForRallyPoint(IRallyPointRecruitmentPoolComponent rallyPointRecruitmentPool)
		{
			_townIdsForRallyPointTownChooser = new List<int>();
			
			var optionsList    = new List<UITextMeshDropdown.Option>();
			
			// Candidate towns come from the team that owns the rally point entity, not from
			// _teamId.
			int playerTeamId = _adventureFacade.MapEntities.GetOwningTeamId(rallyPointRecruitmentPool.MapEntity.Id);
			var mapEntities = _adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(playerTeamId);
			
			var entityList = mapEntities.ToList();

			// The rally point itself and its parent entity cannot be chosen as source towns.
			entityList.RemoveAll(ot => ot.Id == rallyPointRecruitmentPool.MapEntity.Id);
			
			var parentEntity = _adventureFacade.MapEntities.GetParentEntity(rallyPointRecruitmentPool.MapEntity);

			if (parentEntity != null)
			{
				entityList.RemoveAll(ot=>ot.Id == parentEntity.Id);
			}
			
			// Entities without a claimable component stay in the list; claimable ones are dropped
			// when their status is Dead, Dormant or Occupied.
			entityList.RemoveAll(ot =>
			{
				if (!ot.TryGetComponent<IClaimableComponent>(out var claimable))
				{
					return false;
				}

				return claimable.Status == MapEntityClaimState.Dead || claimable.Status == MapEntityClaimState.Dormant || claimable.Status == MapEntityClaimState.Occupied;
			});
			
			// With no eligible town, the dropdown is emptied and disabled and the no-troops state
			// is shown. Refresh is skipped, so the tab stays empty.
			if (entityList.Count == 0)
			{
				if (_townChooser != null)
				{
					_townChooser.Interactable = false;
				}
				if (_townChooser != null)
				{
					_townChooser.SetDropdownOptions(optionsList);
				}
		
				_noTroops.SetActive(true);
				
				ClearEntries();
				
				return;
			}
			
			foreach (var entity in entityList)
			{
				string entityDisplayString = string.Empty;
				
				// A town with a custom name shows as "custom – base name", and Sand() is applied
				// only to the custom part.
				if (entity.TryGetCustomNameKey(out var customNameKey))
				{
					entityDisplayString = _localizationHandler.GetText(customNameKey).Sand() + " – " + _localizationHandler.GetText(entity.NameKey);
				}
				else
				{
					entityDisplayString = _localizationHandler.GetText(entity.NameKey);  
				}
			
				// The option and its id are added together so that their indices stay aligned.
				optionsList.Add(new UITextMeshDropdown.Option(entityDisplayString, null));
				_townIdsForRallyPointTownChooser.Add(entity.Id);
			}

			if (_townChooser != null)
			{
				_townChooser.Interactable = true;
			}
			if (_townChooser != null)
			{
				_townChooser.SetDropdownOptions(optionsList);
			}
			if (_townChooser != null)
			{
				// Selects the first town, which HandleTownChosen then applies.
				_townChooser.DropdownValue = 0;
			}
			if (_townIdsForRallyPointTownChooser.Count > 0)
			{
				HandleTownChosen();
				// Clear removes this handler, so every selection change after this point rebuilds
				// the list.
				rallyPointRecruitmentPool.OnSelectedTownUpdated += HandleSelectedTownUpdated;
			}
						
			Refresh();
		}

		private void HandleSelectedTownUpdated(ITownRecruitmentPoolComponent obj)
		{
			Refresh();
		}

		public void Refresh()
		{
			ClearEntries();

			if (_noTroops.activeSelf)
			{
				return;
			}
			
			// && binds tighter than ||, so the full roster is shown for a town pool only when the
			// map metadata asks for it, and for every rally point pool.
			if (_recruitmentPool is ITownRecruitmentPoolComponent && _adventureFacade.Level.GetMap().Metadata.ShowFullTroopRosterInTowns || _recruitmentPool is IRallyPointRecruitmentPoolComponent)
			{
				
				if (_topContainer != null)
				{
					_topContainer.sizeDelta = new Vector2(_wideLayout, _topContainer.sizeDelta.y);
				}

				var troopReferences = _factionLookup.GetPurchasableUnitsAsReferences(_adventureFacade.Teams.Get(_teamId).FactionIndex);
				SetupFullRosterPurchaseEntries(troopReferences);
			}
			else
			{
				if (_topContainer != null)
				{
					_topContainer.sizeDelta = new Vector2(_narrowLayout, _topContainer.sizeDelta.y);
				}

				SetupPurchaseEntries(_recruitmentPool.AllEntries);
			}

			// A dormant entity still builds its entries but hides the whole troop container.
			_troopContainer.MonoTransform.gameObject.SetActive(!_isOccupied);
		}
		
		public void RecalculateValuesForExistingEntries()
		{
			_currentEntries.ForEach(x=>x.RecalculateValues());
		}

		/// <summary>
		/// Each reference first gets its base entry, and then each gets a renowned entry or a
		/// spacer in the same order, so the second group lines up with the first. Example: for
		/// units A, B, C where only B has an available renowned unit, the order is A, B, C, spacer,
		/// B renowned, spacer.
		/// </summary>
		private void SetupFullRosterPurchaseEntries(IEnumerable<TroopReference> troopReferences)
		{
			var references = new List<TroopReference>(troopReferences);

			// UpreinforcedArmor variants are left out of both layouts.
			references.RemoveAll(tr => tr.UpgradeType == TroopUpgradeType.UpreinforcedArmor);
			
			references.ForEach(CreateTroop);
			references.ForEach(troop =>
			{
				if (_factionLookup.GetUnit(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Renowned, out bool isUnavailable) != null && !isUnavailable)
				{
					CreateTroop(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Renowned);
				}
				else
				{
					AddEmptySpacePlaceholder();
				}
			});
			
		}
		
		/// <summary>
		/// A bare RectTransform child holds one grid cell open where no entry exists.
		/// </summary>
		private void AddEmptySpacePlaceholder()
		{
			GameObject placeholder = new GameObject();
			placeholder.AddComponent<RectTransform>();
			placeholder.transform.SetParent(_troopContainer.MonoTransform);
			placeholder.name = "NoUpgradePlaceholder";
			_noUpgradeplaceholders.Add(placeholder);
		}

		/// <summary>
		/// Gives each None or Renowned reference its missing counterpart, then sorts by upgrade
		/// type and then unit index, so every variant falls into its own group ordered by unit.
		/// Example: unit 3 None plus unit 1 Renowned gains unit 3 Renowned and unit 1 None, so both
		/// groups list unit 1 before unit 3.
		/// </summary>
		private void SetupPurchaseEntries(IEnumerable<TroopReference> troopReferences)
		{
			var references = new List<TroopReference>(troopReferences);
			
			references.RemoveAll(tr => tr.UpgradeType == TroopUpgradeType.UpreinforcedArmor);
			
			var placeholderReferences = new List<TroopReference>();
			
			foreach (var initialTroop in references)
			{
				if (initialTroop.UpgradeType == TroopUpgradeType.None && !references.Any(t=>t.FactionIndex == initialTroop.FactionIndex && t.UnitIndex == initialTroop.UnitIndex && t.UpgradeType == TroopUpgradeType.Renowned))
				{
					placeholderReferences.Add(new TroopReference(initialTroop.FactionIndex, initialTroop.UnitIndex, 0, TroopUpgradeType.Renowned));
				}
				else if (initialTroop.UpgradeType == TroopUpgradeType.Renowned && !references.Any(t=>t.FactionIndex == initialTroop.FactionIndex && t.UnitIndex == initialTroop.UnitIndex && t.UpgradeType == TroopUpgradeType.None))
				{
					placeholderReferences.Add(new TroopReference(initialTroop.FactionIndex, initialTroop.UnitIndex, 0, TroopUpgradeType.None));
				}
			}

			references.AddRange(placeholderReferences);

			references.Sort((a, b) =>
			{
				int result = a.UpgradeType.CompareTo(b.UpgradeType);
				if (result != 0) return result;
				return a.UnitIndex.CompareTo(b.UnitIndex);
			});
			
			references.ForEach(troop =>
			{
				// Base entries are always built. Any other upgrade type is built as Renowned when
				// the lookup returns an available unit, and otherwise becomes a spacer.
				if (troop.UpgradeType == TroopUpgradeType.None)
				{
					CreateTroop(troop);
				}
				else if (_factionLookup.GetUnit(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Renowned, out bool isUnavailable) != null && !isUnavailable)
				{
					CreateTroop(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Renowned);
				}
				else
				{
					AddEmptySpacePlaceholder();
				}
			});

		}
		/// <summary>
		/// The null checks cover calls made before the first Setup has created the pools.
		/// </summary>
		private void ClearEntries()
		{
			_purchaseActiveEntryPool?.RecycleAll();
			_purchaseInactiveEntryPool?.RecycleAll();
			
			_currentEntries.Clear();
			
			foreach (var placeholder in _noUpgradeplaceholders)
			{
				Destroy(placeholder);
			}

			_noUpgradeplaceholders.Clear();
		}

		public void Clear()
		{
			if (_hasRallyRecruitmentPool)
			{
				var rallyPointPool = _recruitmentPool as IRallyPointRecruitmentPoolComponent;
				rallyPointPool.OnSelectedTownUpdated -= HandleSelectedTownUpdated;
			}
            ClearEntries();
		}

		private void CreateTroop(TroopReference reference)
		{
			CreateTroop(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType);
		}
		
		private void CreateTroop(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
		{
			var reference = new TroopReference(factionIndex, unitIndex, upgradeType);
			// Active or inactive pool is chosen by whether the recruitment pool is producing this
			// exact reference.
			IPurchaseTroopsEntry   entry = _recruitmentPool.GetIsProducing(reference) ? _purchaseActiveEntryPool.Take() : _purchaseInactiveEntryPool.Take();

			entry.SetTroop(_teamId, factionIndex, unitIndex, upgradeType, _parentId, _parentType, _recruitmentPool, _teamColorIndex);
			_currentEntries.Add(entry);
		}

		private IPurchaseTroopsEntry PoolCreator(GameObject prefab)
		{
			// Instantiated through the DI container under _troopContainer so injected fields get
			// filled. The new entry starts inactive until it is taken from the pool.
			IPurchaseTroopsEntry entry = _container.InstantiatePrefabForComponent<IPurchaseTroopsEntry>(prefab, _troopContainer.MonoTransform);

			PoolDeactivator(entry);

			return entry;
		}

		private void PoolActivator(IPurchaseTroopsEntry obj)
		{
			obj.transform.gameObject.SetActive(true);
			// Moving it to the last sibling makes the order of Take calls the on-screen order.
			obj.transform.SetAsLastSibling();
		}

		private void PoolDeactivator(IPurchaseTroopsEntry obj)
		{
			obj.transform.gameObject.SetActive(false);
		}

		private void PoolDestructor(IPurchaseTroopsEntry obj)
		{
			Destroy(obj.transform.gameObject);
		}
	}
}
