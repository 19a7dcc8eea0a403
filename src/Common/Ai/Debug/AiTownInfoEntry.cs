/*
 * Fills one town's row in the AI town debug window: the name with claim state and level, a
 * portrait with tooltip details, the enabled child entities with their levels, and the recruitment
 * pool with a summed army value. SetMapEntity binds the town and team, sets the troop HUD owner
 * and the portrait, then calls Refresh. Refresh hides all text lines it made before and then
 * spawns new ones. Spawn, Despawn and DespawnAll reuse text instances through an active list and
 * an inactive queue instead of destroying them. The [Inject] fields must be filled by Zenject
 * before use.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
	public class AiTownInfoEntry : MonoBehaviour
	{
		/// <summary>
		/// Set only by SetMapEntity; Refresh and HandleRefreshTooltip dereference it, so
		/// SetMapEntity must run first.
		/// </summary>
		public IMapEntity Town { get; private set; }

		[SerializeField] private TroopHUD _troops;
		[SerializeField] private UITextMesh _townNameText;
		[SerializeField] private UIImage _townPortraitImage;
		[SerializeField] private UIButton _refreshPortraitTooltipButton;
		[SerializeField] private UITextMesh _townInfoTextPrefab;
		[SerializeField] private UITransform _buildingTextParent;
		[SerializeField] private UITransform _purchasableTroopsParent;
		[SerializeField] private UITextMesh _buildPlanHeader;
		[SerializeField] private UITextMesh _buildPlanText;

		[Inject] private IClientAdventureFacade _clientFacade;
		[Inject] private IServerAdventureFacade _serverFacade;
		[Inject] private ILocalizationHandler _localizationHandler;
		[Inject] private IFactionLookup _factionLookup;
		[Inject] private IConvertTownTable _convertTownTable;
		[Inject] private IResearchLookup _researchLookup;

		/// <summary>
		/// Text lines shown now; the queue below holds hidden instances ready for reuse.
		/// </summary>
		private List<UITextMesh> _activeEntries = new List<UITextMesh>();
		private Queue<UITextMesh> _inactiveEntries = new Queue<UITextMesh>();

		private int _teamId;

		private void OnEnable()
		{
			_refreshPortraitTooltipButton.OnClicked += HandleRefreshTooltip;
		}

		private void OnDisable()
		{
			_refreshPortraitTooltipButton.OnClicked -= HandleRefreshTooltip;
		}

		public void Refresh()
		{
			_townNameText.Text = _localizationHandler.GetText(Town.NameKey);

			IClaimableComponent claimableComponent = Town.GetComponent<IClaimableComponent>();

			if (claimableComponent != null)
			{
				if (claimableComponent.Status != MapEntityClaimState.Claimed)
				{
					// Only an unclaimed-type status is added, in brackets after the name; claimed
					// towns show the bare name.
					_townNameText.Text += $" ({claimableComponent.Status})";
				}
			}

			if (Town.TryGetComponent(out ILevelComponent levelComponent))
			{
				// Appended with no leading space, so a name can end like "(status)(lvl.2)".
				_townNameText.Text += $"(lvl.{levelComponent.Level})";
			}

			RefreshBuildPlanText();

			// Returns every earlier line to the pool first, so repeated refreshes do not pile up
			// duplicates.
			DespawnAll();

			foreach (IMapEntity child in _clientFacade.MapEntities.GetChildEntities(Town.Id))
			{
				// Disabled children get no line.
				if (child.IsEnabled)
				{
					UITextMesh entryInstance = Spawn();
					entryInstance.Text = _localizationHandler.GetText(child.NameKey);
					entryInstance.Parent = _buildingTextParent;
					// Each new line is moved to first sibling, so later children end up above
					// earlier ones.
					entryInstance.MakeFirstSibling();

					if (child.TryGetComponent(out ILevelComponent buildingLevelComponent))
					{
						entryInstance.Text += $". Level {buildingLevelComponent.Level}";
					}
				}
			}

			ITownRecruitmentPoolComponent recruitmentPoolComponent = Town.GetComponent<ITownRecruitmentPoolComponent>();
			int army = 0;
			if (recruitmentPoolComponent != null)
			{
				foreach (TroopReference troopReference in recruitmentPoolComponent.AllEntries)
				{
					// Empty pool entries are skipped and add nothing to the army value.
					if (troopReference.Size > 0)
					{
						string troopName = _clientFacade.Troops.GetUnitDefinition(troopReference).NameKey;
						// Example: two entries worth 40 and 60 for their sizes give "Army Value:
						// 100".
						army += _factionLookup.GetTroopValue(troopReference, troopReference.Size);

						UITextMesh entryInstance = Spawn();
						entryInstance.Text = $"{troopReference.Size} {_localizationHandler.GetPluralText(troopName, troopReference.Size)}";
						entryInstance.Parent = _purchasableTroopsParent;
						entryInstance.MakeFirstSibling();
					}
				}

				// The total goes after the troop lines and is left out when no troops are present.
				if (army > 0)
				{
					UITextMesh prefabInstance4 = Spawn();
					prefabInstance4.Text = $"Army Value: {army}";
					prefabInstance4.Parent = _purchasableTroopsParent;
					prefabInstance4.MakeLastSibling();
				}
			}
		}

		private void RefreshBuildPlanText()
		{
		}

		public void SetMapEntity(IMapEntity mapEntity, int teamId)
		{
			_teamId = teamId;
			Town = mapEntity;
			_troops.SetOwner(mapEntity.Id, TroopParentType.Town);

			IMapEntityBlueprint blueprint = _clientFacade.MapEntities.GetBlueprint(mapEntity.BlueprintId);
			_townPortraitImage.Sprite = blueprint.Portrait;
			HandleRefreshTooltip();

			Refresh();
		}

		private void HandleRefreshTooltip()
		{
			// Tooltip details use the town's current owning team from the facade, not the stored
			// _teamId.
			_townPortraitImage.SetDetails(_clientFacade.MapEntities.GetTownDetails(Town, _clientFacade.MapEntities.GetOwningTeamId(Town.Id)));
		}

		private UITextMesh Spawn()
		{
			UITextMesh spawnedEntry = null;

			if (_inactiveEntries.Count > 0)
			{
				spawnedEntry = _inactiveEntries.Dequeue();
			}
			else
			{
				// New instances start under the building parent; callers then set Parent to the
				// section they belong in.
				spawnedEntry = Instantiate(_townInfoTextPrefab, _buildingTextParent.MonoTransform);
			}

			spawnedEntry.gameObject.SetActive(true);
			_activeEntries.Add(spawnedEntry);

			return spawnedEntry;
		}

		private void Despawn(UITextMesh entry)
		{
			entry.gameObject.SetActive(false);
			// Hidden entries move to the end so they do not sit between visible lines.
			entry.transform.SetAsLastSibling();
			_inactiveEntries.Enqueue(entry);
			_activeEntries.Remove(entry);
		}

		private void DespawnAll()
		{
			// Walks backwards because Despawn removes from _activeEntries while the loop runs.
			for (int i = _activeEntries.Count - 1; i >= 0; i--)
			{
				Despawn(_activeEntries[i]);
			}

			_activeEntries.Clear();
		}
	}
}
