/*
 * Fills one town row of the troop panel. SetTown writes the town's name and level, then spawns one
 * income row per troop reference in the town's recruitment pool. Each income row gets its
 * available count and the child entities producing that troop. A selection in any income row is
 * forwarded through OnSelectedEntity, whose subscribers are cleared whenever this object is
 * disabled. Clicking the town name moves the camera to the town.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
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
	public class KingdomTroopOverviewTownEntry : MonoBehaviour
	{
		[SerializeField] private KingdomTroopOverviewIncomeEntry _incomeEntryPrefab;
		[SerializeField] private Transform _incomeEntryParent;
		[SerializeField] private UITextMesh _townNameText;
		[SerializeField] private UITextMesh _upgradeText;
		
		[Inject] private DiContainer _container;
		[Inject] private ILocalizationHandler _localization;
		[Inject] private IClientAdventureFacade _facade;
		[Inject] private ICameraController _cameraController;
		[Inject] private ICartographyConverter _converter;
		
		private SimpleGameObjectPool<KingdomTroopOverviewIncomeEntry> _entryPool;
		private IMapEntity _town;
		
		public event Action OnSelectedEntity; 
		
		// Unity events
		[Inject]
		private void Initialize()
		{
			_entryPool = new SimpleGameObjectPool<KingdomTroopOverviewIncomeEntry>(_incomeEntryPrefab, _incomeEntryParent, _container);
			_townNameText.OnClickedInside += HandleTownNameClicked;
		}
		
		private void OnDestroy()
		{
			// The null check covers a destroy that happens before injection has built the pool.
			_entryPool?.DespawnAll();
			_town = null;
			_townNameText.OnClickedInside -= HandleTownNameClicked;
		}
		
		private void OnDisable()
		{
			// Clearing subscribers on disable means handlers added by an earlier fill do not stay
			// attached once the row is disabled.
			OnSelectedEntity = null;
		}
		
		public void SetTown(IMapEntity town, out Selectable firstSelectable)
		{
			_town = town;
			// Stays null when the recruitment pool has no incomes, because the loop below never
			// runs.
			firstSelectable = null;
			
			// Name
			_townNameText.Text = town.TryGetCustomNameKey(out string customTownName)
				? $"{_localization.GetText(customTownName).Sand()} – {_localization.GetText(town.NameKey)}"
				: _localization.GetText(town.NameKey);
			
			// Upgrade
			ILevelComponent levelComponent = town.GetComponent<ILevelComponent>();
			// The level pair is passed to the localized string as one tuple, e.g. (2, 4) for a
			// town at level 2 of 4.
			_upgradeText.Text = _localization.GetText("Adventure/KingdomTroopOverview/TownUpgrades", (levelComponent.Level, levelComponent.MaxLevel));

			// Income
			_entryPool.DespawnAll();
			ITownRecruitmentPoolComponent recruitmentPool = town.GetComponent<ITownRecruitmentPoolComponent>();
			foreach (TroopReference troop in recruitmentPool.AllIncomes)
			{
				// The count comes from the town's own pool, keyed by the faction, unit and upgrade
				// type of this income.
				int availableTroops = recruitmentPool.GetAvailableTroops(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType);
				
				KingdomTroopOverviewIncomeEntry entry = _entryPool.Spawn();
				// Inserted at the top, so rows appear in reverse AllIncomes order, while
				// firstSelectable comes from the first income.
				entry.transform.SetAsFirstSibling();
				
				IMapEntity[] childResponsibleForTheProduction = GetProducingChildren(town, troop);
				entry.SetTroop(troop, availableTroops, childResponsibleForTheProduction);

				// A selection in an income row bubbles up through HandleEntrySelectedEntity to
				// this row's subscribers, such as the menu's Hide.
				entry.OnSelectedEntity += HandleEntrySelectedEntity;
				
				if (firstSelectable == null)
					firstSelectable = entry.Button.GetSelectable();
			}
		}
		
		// Event Handlers
		private void HandleEntrySelectedEntity()
		{
			OnSelectedEntity?.Invoke();
		}
		
		// Helper
		private IMapEntity[] GetProducingChildren(IMapEntity town, TroopReference troop)
		{
			List<IMapEntity> producingChildren = new List<IMapEntity>();
			foreach (IMapEntity child in _facade.MapEntities.GetChildEntities(town.Id))
			{
				// A child counts only if it has its own recruitment pool that reports producing
				// this exact troop. A town with no such child yields an empty array.
				if (child.TryGetComponent(out IRecruitmentPoolComponent recruitmentPool) && recruitmentPool.GetIsProducing(troop))
					producingChildren.Add(child);
			}

			return producingChildren.ToArray();
		}
		
		private void HandleTownNameClicked(Vector2 clickPosition)
		{
			// _town is null before SetTown and after OnDestroy, and in those cases the click is
			// ignored.
			if (_town != null)
			{
				// The town's map position is converted to an integer grid point, then to world
				// space, before the camera moves there.
				Vector3 position = _converter.PointToWorld(_town.Position.ToInt2()).ToVector3();
				_cameraController.MoveToPosition(position);
			}
		}
	}
}
