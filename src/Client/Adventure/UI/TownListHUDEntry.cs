/*
 * Drives one pooled HUD list row for a town-like map entity. SetTown binds the entity, fills in
 * the portrait and calls RefreshStatus, which shows the level, a siege status icon or a free-build
 * marker. Initialize subscribes to button clicks, hovers, gamepad focus and construction-completed
 * events, and Dispose removes the same handlers, so the two must stay paired. Clicks, double
 * clicks, gamepad selection and cancel go to the owner through OnUIEvent, while hover and gamepad
 * focus raise OnHoverTown signals. Hover, selection and RefreshStatus read _entity without a null
 * check, so SetTown must run before them.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Extensions;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	using SongsOfConquest.Client.Gamestate;
	using SongsOfConquest.Common.Entities;
	using SongsOfConquest.Common.Entities.Adventure;

	public class TownListHUDEntry : ITownListHUDEntry, IInitializable, ITickable, System.IDisposable
	{
		
		/// <summary>
		/// Serialized view references. The status sprites come in pairs: RefreshStatus uses the
		/// first of each pair when the local team's own town is the target and the second
		/// otherwise.
		/// </summary>
		[System.Serializable]
		public class Settings
		{
			public UITransform Container;
			public UIButton Button;
			public Image Selected;
			public Image Portrait;
			public UITextMesh Level;
			public Image AvailableBuildSite;
			public Image HammerIcon;
			/// <summary>
			/// Tinted with the local team's color in RefreshStatus, but only when the entity has a
			/// claimable component.
			/// </summary>
			public List<TeamColorUINode> TeamColorUINodes;
			
			public Image StatusImage;
			public Image StatusHighlight;
			public GameObject StatusBackground;
			public Sprite OccupiedSprite;
			public Sprite OccupyingSprite;
			public Sprite RazeSprite;
			public Sprite RazingSprite;
			public Sprite ConvertSprite;
			public Sprite ConvertingSprite;
			/// <summary>
			/// Used for the status icon and highlight whenever IsBeingSieged is false.
			/// </summary>
			public Color SiegeOtherColor = Color.blue;
			public Color OccupiedColor = Color.blue;
			public Color RazeColor = Color.red;
			public Color ConvertColor = Color.yellow;
		}
		
		private Settings _settings;
		private IClientAdventureFacade _facade;
		private ISelectionHandler _selectionHandler;
		private IMapEntity _entity;
		private IInputManager _inputManager;
		[Inject] private IHUDActionSignals _hudActionSignals;
		[Inject]
		private ISoundManager _soundManager;
		/// <summary>
		/// Added to the button's GameObject in Initialize so gamepad or keyboard focus changes
		/// reach this entry. It stays null when Settings.Button is null.
		/// </summary>
		private UISelectionProxy _gamepadSelectionProxy;

		/// <summary>
		/// Set only inside RefreshStatus's claimable branch, so it keeps its last value for
		/// entities without a claimable component or outside the settlement and watchtower
		/// categories.
		/// </summary>
		public bool IsBeingSieged { get; private set; }

		/// <summary>
		/// Raised for Clicked, DoubleClicked, Selected and Cancel. The subscriber decides what each
		/// one does.
		/// </summary>
		public ITownListHUDEntry.TownListHUDEntryEventHandler OnUIEvent { get; set; }
		public IMapEntity Town => _entity;
		

		public Selectable GetSelectable()
		{
			return _settings.Button.GetSelectable();
		}

		[Inject]
		public TownListHUDEntry(Settings settings, IClientAdventureFacade facade, ISelectionHandler selectionHandler, IInputManager inputManager)
		{
			_settings = settings;
			_facade = facade;
			_selectionHandler = selectionHandler;
			_inputManager = inputManager;
		}

		public bool Active
		{
			get => _settings.Container.Active;
			set => _settings.Container.Active = value;
		}

		/// <summary>
		/// Uses the level-specific portrait when the entity has a level component. The portrait is
		/// drawn at native size, doubled in scale and placed at the origin around its blueprint
		/// pivot. MakeLastSibling then moves the container to the end of its parent's child order.
		/// </summary>
		public void SetTown(IMapEntity entity)
		{
			_entity = entity;

			if (_settings.Portrait != null)
			{
				var blueprint = _facade.MapEntities.GetBlueprint(_entity.BlueprintId);
				ILevelComponent levelComponent = _entity.GetComponent<ILevelComponent>();
				_settings.Portrait.sprite = levelComponent != null ? blueprint.GetPortrait(levelComponent.Level) : blueprint.Portrait;
				_settings.Portrait.SetNativeSize();
				_settings.Portrait.rectTransform.pivot = blueprint.PortraitPivot;
				_settings.Portrait.rectTransform.localPosition = Vector3.zero;
				_settings.Portrait.rectTransform.localScale = Vector3.one * 2f;
			}

			RefreshStatus();
			_settings.Container.MakeLastSibling();
		}
		
		/// <summary>
		/// Hides the build-site marker first. For settlements and watchtowers it then resets the
		/// status visuals and shows the one matching the claim state. Other categories skip
		/// straight to the final check, which brings the marker back only when no status image is
		/// showing.
		/// </summary>
		public void RefreshStatus()
		{
			_settings.AvailableBuildSite.gameObject.SetActive(false);
			
			if (_entity.Category == MapEntityCategory.Settlement || _entity.Category == MapEntityCategory.Watchtower)
			{
				if (_entity.TryGetComponent(out ILevelComponent lcomponent))
				{
					_settings.Level.text = lcomponent.Level.ToString();
				}
				_settings.StatusImage.gameObject.SetActive(false);
				_settings.StatusHighlight.gameObject.SetActive(false);
				_settings.StatusBackground.SetActive(false);

				if (_entity.TryGetComponent(out IClaimableComponent claimableComponent))
				{
					int localTeamId = _facade.Teams.LocalTeamInControlId;
					// Each flag needs three things: the matching state, the local team as original
					// owner, and a different claiming team. For example, with local team 1,
					// original owner 1, claimed by 2 and state Occupy, only localTeamOccupying is
					// true.
					bool localTeamRazing = claimableComponent.Status == MapEntityClaimState.Raze 
					                       && claimableComponent.OriginalOwnerTeamId == localTeamId 
					                       && claimableComponent.ClaimedTeamId != localTeamId;
					bool localTeamOccupying = claimableComponent.Status == MapEntityClaimState.Occupy 
					                          && claimableComponent.OriginalOwnerTeamId == localTeamId  
					                          && claimableComponent.ClaimedTeamId != localTeamId;
					bool localTeamConverting = claimableComponent.Status == MapEntityClaimState.Convert 
					                           && claimableComponent.OriginalOwnerTeamId == localTeamId 
					                           && claimableComponent.ClaimedTeamId != localTeamId;

					IsBeingSieged = localTeamRazing || localTeamOccupying || localTeamConverting;

					foreach (var colorUIItem in _settings.TeamColorUINodes)
					{
						colorUIItem.Color = _facade.Teams.LocalTeamInControl.Color;
					}

					// Any other claim state leaves every status visual hidden by the reset above.
					switch (claimableComponent.Status)
					{
						case MapEntityClaimState.Raze:
							// The highlight appears only when the local team's own town is being
							// razed. The same flag picks RazeSprite over RazingSprite, and Convert
							// and Occupy follow this pattern.
							_settings.StatusHighlight.gameObject.SetActive(localTeamRazing);
							_settings.StatusHighlight.color = IsBeingSieged ? _settings.RazeColor : _settings.SiegeOtherColor;
							_settings.StatusImage.color = IsBeingSieged ? _settings.RazeColor : _settings.SiegeOtherColor;
							_settings.StatusBackground.SetActive(true);
							_settings.StatusImage.gameObject.SetActive(true);
							_settings.StatusImage.sprite = localTeamRazing? _settings.RazeSprite : _settings.RazingSprite;
							break;
						
						case MapEntityClaimState.Convert:
							_settings.StatusHighlight.gameObject.SetActive(localTeamConverting);
							_settings.StatusHighlight.color = IsBeingSieged ? _settings.ConvertColor : _settings.SiegeOtherColor;
							_settings.StatusImage.color = IsBeingSieged ? _settings.ConvertColor : _settings.SiegeOtherColor;
							_settings.StatusBackground.SetActive(true);
							_settings.StatusImage.gameObject.SetActive(true);
							_settings.StatusImage.sprite = localTeamConverting? _settings.ConvertSprite : _settings.ConvertingSprite;
							break;
						
						case MapEntityClaimState.Occupy:
							_settings.StatusHighlight.gameObject.SetActive(localTeamOccupying);
							_settings.StatusHighlight.color = IsBeingSieged ? _settings.OccupiedColor : _settings.SiegeOtherColor;
							_settings.StatusImage.color = IsBeingSieged ? _settings.OccupiedColor : _settings.SiegeOtherColor;
							_settings.StatusBackground.SetActive(true);
							_settings.StatusImage.gameObject.SetActive(true);
							_settings.StatusImage.sprite = localTeamOccupying? _settings.OccupiedSprite : _settings.OccupyingSprite;
							break;
					}
				}			
			}

			// IsActive also needs the image enabled and active in the hierarchy. This keeps the
			// build-site marker from showing next to a status icon.
			if (!_settings.StatusImage.IsActive())
			{
				_settings.AvailableBuildSite.gameObject.SetActive(!_facade.MapEntities.IsConstructingAtMaxCapacity(_entity.Id));	
			}
		}

		/// <summary>
		/// The button handlers are added only when Settings.Button is set, which matches the same
		/// check in Dispose.
		/// </summary>
		public void Initialize()
		{
			if (_settings.Button != null)
			{
				_settings.Button.OnClickedWithEvent += HandleButtonClicked;
				_settings.Button.OnDoubleClickedWithEvent += HandleDoubleClicked;
				_settings.Button.OnHoverEnter += HandleHoverEnter;
				_settings.Button.OnHoverExit += HandleHoverExit;

				_gamepadSelectionProxy = _settings.Button.gameObject.AddComponent<UISelectionProxy>();
				_gamepadSelectionProxy.OnSelect += OnButtonSelected;
				_gamepadSelectionProxy.OnDeselect += OnButtonDeselected;
				_gamepadSelectionProxy.OnCancel += OnButtonCancel;
			}

			_facade.Commands.OnConstructionCompleted += HandleConstructionCompleted;
		}
		
		public void Dispose()
		{
			if (_settings.Button != null)
			{
				_settings.Button.OnClickedWithEvent -= HandleButtonClicked;
				_settings.Button.OnDoubleClickedWithEvent -= HandleDoubleClicked;
				_settings.Button.OnHoverEnter -= HandleHoverEnter;
				_settings.Button.OnHoverExit -= HandleHoverExit;
				
				_gamepadSelectionProxy.OnSelect -= OnButtonSelected;
				_gamepadSelectionProxy.OnDeselect -= OnButtonDeselected;
				_gamepadSelectionProxy.OnCancel -= OnButtonCancel;
			}
			
			_facade.Commands.OnConstructionCompleted -= HandleConstructionCompleted;
		}

		/// <summary>
		/// In gamepad or keyboard mode, focus stands in for mouse hover, so it refreshes the
		/// tooltip and raises the hover signal. In other modes only the Selected event goes out.
		/// </summary>
		private void OnButtonSelected(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData eventData)
		{
			if (_inputManager.CurrentInputMode == InputMode.GamepadOrKeyboard)
			{
				RefreshTooltip();
				_hudActionSignals.OnHoverTown.SafeInvoke(_entity.Id, true);
			}

			OnUIEvent?.Invoke(this, TownListHUDEntryEvent.Selected, eventData);
		}

		private void OnButtonDeselected(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData eventData)
		{
			if (_inputManager.CurrentInputMode == InputMode.GamepadOrKeyboard)
			{
				_hudActionSignals.OnHoverTown.SafeInvoke(_entity.Id, false);
			}
		}

		/// <summary>
		/// Forwarded so the owner can react to a gamepad or keyboard cancel on this row.
		/// </summary>
		private void OnButtonCancel(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData eventData)
		{
			OnUIEvent?.Invoke(this, TownListHUDEntryEvent.Cancel, eventData);
		}

		/// <summary>
		/// Runs every frame, so the selection frame follows SelectedMapEntity without any event.
		/// With no town set it stays hidden.
		/// </summary>
		public void Tick()
		{
			var selected = _entity != null && _selectionHandler.SelectedMapEntity == _entity;
			_settings.Selected.gameObject.SetActive(selected);
		}

		/// <summary>
		/// The payload names the built entity, and comparing its parent's Id with this town's Id
		/// matches construction inside the town. A copy of HammerIcon spawns under the container
		/// and waits 0.2 s. Over the next 0.5 s it grows to scale (-4,4,1), rises 100 units and
		/// fades. It is destroyed at 0.7 s, when those tweens end.
		/// </summary>
		private void HandleConstructionCompleted(OnConstructionCompletedPayload payload)
		{
			var _t = _entity?.Id == _facade.MapEntities.GetParentEntity(payload.EntityId).Id;
			if (_t)
			{
				var duration = 0.5f;
				var delay = 0.2f;
				var new_image = UnityEngine.Object.Instantiate(_settings.HammerIcon,
					_settings.HammerIcon.transform.position,
					Quaternion.identity, _settings.Container.transform);
				new_image.SetNativeSize();
				// A negative x mirrors the copy, and the scale target also has a negative x, so it
				// stays mirrored while it grows.
				new_image.transform.localScale = new Vector3(-1, 1, 1);
				new_image.gameObject.SetActive(true);
				new_image.transform.DOScale(new Vector3(-4, 4, 1), duration).SetDelay(delay);
				new_image.rectTransform.DOAnchorPosY(new_image.rectTransform.localPosition.y + 100f, 0.5f).SetDelay(delay);
				new_image.DOFade(0f, duration).SetDelay(delay);
				UnityEngine.Object.Destroy(new_image.gameObject, duration + delay);
				_soundManager.PostEvent("Common_ConstructionComplete");
			}
		}

		/// <summary>
		/// The mouse counterpart of OnButtonDeselected, raised in any input mode.
		/// </summary>
		private void HandleHoverExit(IUIButton obj)
		{
			_hudActionSignals.OnHoverTown.SafeInvoke(_entity.Id, false);
		}

		private void HandleHoverEnter(IUIButton obj)
		{
			RefreshTooltip();
			_hudActionSignals.OnHoverTown.SafeInvoke(_entity.Id, true);
		}
		
		/// <summary>
		/// Towns owned by another team get hostile details at Unknown scouting level. The local
		/// team's towns get full town details switched to the Generic view. The cast throws
		/// InvalidCastException if those details are not AdventureTownDetails.
		/// </summary>
		private void RefreshTooltip()
		{
			if (_settings.Button != null)
			{
				var owningTeamId = _facade.MapEntities.GetOwningTeamId(_entity.Id);
				IDetails tooltipDetails;
				
				if (owningTeamId != _facade.Teams.LocalTeamInControlId)
				{
					tooltipDetails = _facade.MapEntities.GetHostileTownDetails(_entity, ScoutingDetailLevel.Unknown);

				}
				else
				{
					var details = (AdventureTownDetails)_facade.MapEntities.GetTownDetails(_entity, owningTeamId);
					details.ViewMode = AdventureTownDetails.TownViewMode.Generic;
					tooltipDetails = details;
				}
				_settings.Button.SetDetails(tooltipDetails);
				_settings.Button.Text = _entity.ToString();
			}
		}

		private void HandleButtonClicked(UnityEngine.EventSystems.BaseEventData eventData)
		{
			OnUIEvent?.Invoke(this, TownListHUDEntryEvent.Clicked, eventData);
		}
		
		private void HandleDoubleClicked(UnityEngine.EventSystems.BaseEventData eventData)
		{
			OnUIEvent?.Invoke(this, TownListHUDEntryEvent.DoubleClicked, eventData);
		}
	}
	
	
}
