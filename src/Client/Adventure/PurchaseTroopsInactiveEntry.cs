/*
 * A Unity list entry that shows a troop with a message about why none can be bought. SetTroop
 * builds a troop reference and shows a paused portrait. It picks the message based on whether the
 * recruitment pool is producing that troop, and it attaches a PurchaseTroopsEntryDetails tooltip.
 * Selection highlighting is wired only in gamepad mode. There, the selectable's onSelect hook
 * plays a hover sound, toggles the selection frame and raises OnSelected. OnEnable resyncs the
 * frame with the event system's current selection, and OnDisable hides it.
 */
using IClientAdventureFacade = SongsOfConquest.Client.Gamestate.IClientAdventureFacade;
using DG.Tweening;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Localization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Image = UnityEngine.UI.Image;

namespace SongsOfConquest.Client.Adventure
{
	public class PurchaseTroopsInactiveEntry : MonoBehaviour, IPurchaseTroopsEntry, IUISelectableHolder
	{
		[SerializeField]
		private RectTransform _upgradeDecoration;

		[SerializeField]
		private UITextMesh _noTroopsText;

		[Header("Portrait")]
		[SerializeField]
		private UISpriteAnimator _portraitSpriteAnimator;

		[SerializeField]
		private UITransform _tooltipTransform;

		[SerializeField]
		private UITooltipProxy _tooltipProxy;
		[SerializeField]
		private GameObject _selectionFrame;

		[Header("Gamepad")]
		[SerializeField]
		private StaticTooltipLocation _staticTooltipLocation;

		[Inject]
		private IFactionLookup _factionLookup;
		[Inject]
		private ILocalizationHandler _localizationHandler;
		[Inject]
		private IClientAdventureFacade _adventureFacade;
		[Inject]
		private IInputManager _inputManager;
		[Inject]
		private Fennelia.Sound.ISoundManager _soundManager;

		private UISelectable _selectable;

		private TroopReference _troopReference;
		TroopReference IPurchaseTroopsEntry.TroopReference => _troopReference;

		public event IPurchaseTroopsEntry.SelectionCallback OnSelected;

		public StaticTooltipLocation StaticTooltipLocation => _staticTooltipLocation;
		public UITransform IntegrateTooltipable => _tooltipTransform;

		private void OnEnable()
		{
			_tooltipProxy.tooltip = _tooltipTransform;
			if (_inputManager.CurrentInputMode == InputMode.Gamepad)
			{
				RefreshSelectionVisuals();
			}
			else
			{
				_selectionFrame.SetActive(false);
			}
		}

		private void OnDisable()
		{
			_selectionFrame.SetActive(false);
		}

		public void SetTroop(int teamId, int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int parentId, TroopParentType parentType, IRecruitmentPoolComponent recruitmentPool, int teamColorIndex)
		{
			// The third argument is fixed at 1, whatever the pool holds.
			_troopReference = new TroopReference(factionIndex, unitIndex, 1, upgradeType);
			// The decoration shows for any upgrade type whose numeric value is not zero.
			_upgradeDecoration.gameObject.SetActive((int) upgradeType != 0);

			SpriteAnimation portraitAnim = _factionLookup.GetUnitVisualDefinition(_troopReference).Prefab.GetComponent<ISpriteAnimator>().Animation;

			_portraitSpriteAnimator.Animation = portraitAnim;
			// The portrait is generated and then paused, so it shows a still frame.
			_portraitSpriteAnimator.Generate(true);
			_portraitSpriteAnimator.Pause();

			bool isProducing = recruitmentPool.GetIsProducing(_troopReference);
			// A producing troop gets the empty-pool text; a troop that is not produced gets the
			// not-produced text.
			_noTroopsText.Text = _localizationHandler.GetText(isProducing ? "Adventure/PurchaseTroopsMenu/NothingInThePool" : "Adventure/PurchaseTroopsMenu/NoTroopsProduced");

			if (_inputManager.CurrentInputMode == InputMode.Gamepad)
			{
				// The selectable is fetched once and then reused. GetSelectable returns null until
				// SetTroop has run in gamepad mode.
				if (_selectable == null)
				{
					_selectable = GetComponent<UISelectable>();
				}
				// Assigning rather than adding means repeated SetTroop calls replace the handler
				// instead of stacking calls.
				_selectable.onSelect = HandleSelectableSelected;
				RefreshSelectionVisuals();
			}

			// Producer buildings are looked up only when the pool is not producing this troop.
			// Otherwise the list stays null, which Draw never reads because it returns early for
			// producing troops.
			PurchaseTroopsEntryDetails tooltipDetails = new()
			{
				IsDwelling = recruitmentPool.MapEntity.HasComponent<ITroopDwellingComponent>(),
				TroopDetails = _adventureFacade.Troops.GetDetails(_troopReference, _adventureFacade.GetMaxTroopSize(_troopReference, parentType, parentId)),
				Cost = _factionLookup.GetBaseTroopCost(_troopReference),
				IsCurrentlyProducing = isProducing,
				UnitProducingBuildings = !isProducing
					? _factionLookup.GetBuildingsThatProduceUnit(_troopReference).Select(x => new PurchaseTroopsEntryDetails.BuildingsThatProduceInfo{BuildingNameKey = _adventureFacade.MapEntities.GetBlueprint((ushort)x.BuildingType).NameKey, RequiredLevel = x.RequiredLevel}).ToList()
					: null
			};

			_tooltipTransform.SetDetails(tooltipDetails);
		}

		private void HandleSelectableSelected(bool selected)
		{
			if (selected)
			{
				_soundManager.PostEvent("Common_HoverButton");
			}
			RefreshSelectionVisuals(selected);
			OnSelected?.Invoke(this, selected);
		}

		private void RefreshSelectionVisuals()
		{
			// With no event system or nothing selected, the frame is left as it was.
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
			{
				RefreshSelectionVisuals(EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() == GetSelectable());
			}
		}
		
		private void RefreshSelectionVisuals(bool selected)
		{
			_selectionFrame.SetActive(selected);
		}

		public Selectable GetSelectable()
		{
			return _selectable;
		}

		/// <summary>
		/// This method has no body, so calling it changes nothing.
		/// </summary>
		public void RecalculateValues()
		{
		}
	}
}
