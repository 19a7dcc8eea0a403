/*
 * Handles dragging troops onto army slots, either from the troop picker or from another slot. A
 * drag started from a slot removes the troop from that slot at once by setting its size to 0, and
 * keeps the troop in _currentTroopReference. Dropping onto a slot writes that troop there. When
 * the drag came from a slot and the target was occupied, the target's troop goes to the source
 * slot, so the two swap. LateTick makes the drag image follow the primary pointer and ends the
 * drag when the pointer is released.
 */
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.ArmyCreator;
using SongsOfConquest.Client.UI;
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using UnityEngine;
using Zenject;
using ILogger = SongsOfConquest.Common.ILogger;
using SongsOfConquest.Common.Gamestate.Faction;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class TroopDragger : IInitializable, ILateTickable, IDisposable
	{
		public class Settings
		{
			public IUITransform DragTransform;
			public IUIImage DragImage;
		}

		private readonly Settings _settings;
		private readonly UnitSlotManager _unitSlotManager;
		private readonly TroopPicker _troopPicker;
		private readonly ArmyReferenceBuilder _armyReferenceBuilder;
		private readonly IFactionLookup _factionLookup;
		private readonly ITroopLookup _troopLookup;
		private readonly InputManager _input;

		private bool _isDragging;
		/// <summary>
		/// Holds -1 when the drag came from the troop picker.
		/// </summary>
		private int _lastDraggedFromSlot;
		private TroopReference _currentTroopReference;

		[Inject]
		public TroopDragger(
			Settings settings,
			UnitSlotManager unitSlotManager,
			TroopPicker troopPicker,
			ArmyReferenceBuilder armyReferenceBuilder,
			IFactionLookup factionLookup,
			ITroopLookup troopLookup,
			InputManager input
			)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_unitSlotManager = unitSlotManager ?? throw new ArgumentNullException(nameof(unitSlotManager));
			_troopPicker = troopPicker ?? throw new ArgumentNullException(nameof(troopPicker));
			_armyReferenceBuilder = armyReferenceBuilder ?? throw new ArgumentNullException(nameof(armyReferenceBuilder));
			_factionLookup = factionLookup ?? throw new ArgumentNullException(nameof(factionLookup));
			_troopLookup = troopLookup ?? throw new ArgumentNullException(nameof(troopLookup));
			_input = input ?? throw new ArgumentNullException(nameof(input));

			// Hides the drag visual from the start, so nothing shows before the first drag.
			StopDragging();
		}

		public void Initialize()
		{
			_troopPicker.OnUnitDragged += HandleTroopPickerDragged;
			_unitSlotManager.OnSlotDragged += HandleSlotDragged;
			_unitSlotManager.OnSlotDropped += HandleSlotDropped;
		}

		private void HandleTroopPickerDragged(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
		{
			// Only one drag at a time; new drag events are ignored until the current one stops.
			if (_isDragging)
			{
				return;
			}

			_lastDraggedFromSlot = -1;
			// A troop taken from the picker always starts with size 1.
			StartDragging(factionIndex, unitIndex, 1, upgradeType);
		}

		private void HandleSlotDragged(int slotIndex)
		{
			if (_isDragging)
			{
				return;
			}

			_lastDraggedFromSlot = slotIndex;
			var startReference = _armyReferenceBuilder.GetTroop(slotIndex);
			StartDragging(startReference.FactionIndex, startReference.UnitIndex, startReference.Size, startReference.UpgradeType);

			// Emptying the source slot now means the troop is not shown in two places during the
			// drag.
			startReference.Size = 0;
			_armyReferenceBuilder.SetTroop(slotIndex, startReference);
		}

		private void HandleSlotDropped(int slotIndex)
		{
			if (!_isDragging)
			{
				return;
			}

			var endSlotTroop = _armyReferenceBuilder.GetTroop(slotIndex);

			// Dropping back on the source slot finds it already at size 0, so no swap takes place
			// and the troop is simply put back.
			if (_lastDraggedFromSlot >= 0 && endSlotTroop.Size > 0)
			{
				var startSlotTroop = _armyReferenceBuilder.GetTroop(_lastDraggedFromSlot);
				startSlotTroop.FactionIndex = endSlotTroop.FactionIndex;
				startSlotTroop.UnitIndex = endSlotTroop.UnitIndex;
				startSlotTroop.Size = endSlotTroop.Size;
				startSlotTroop.UpgradeType = endSlotTroop.UpgradeType;
				_armyReferenceBuilder.SetTroop(_lastDraggedFromSlot, startSlotTroop);
			}

			// The size passed is at least 1, so even a size-0 reference lands as one unit.
			_armyReferenceBuilder.SetTroop(slotIndex, new TroopReference(_currentTroopReference, Mathf.Max(1, _currentTroopReference.Size)));

			StopDragging();
		}

		private void StartDragging(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType)
		{
			// Positions the image first, so it does not flash at its old location.
			UpdatePosition();

			var factionVisuals = _factionLookup.GetFactionVisualDefinition(factionIndex);

			_currentTroopReference = new TroopReference(factionIndex, unitIndex, size, upgradeType);

			// Removes the previous drag sprite before loading the new one.
			_settings.DragImage.DestroyAllChildren();
			_troopLookup.InstantiateUISprite(_currentTroopReference, _settings.DragImage.MonoTransform, true, TroopReplacementMaterialType.Fog)
				.Wait(result =>
				{
					// Recoloring runs in the callback passed to Wait, after the sprite request
					// completes.
					_settings.DragTransform.Recolor(factionVisuals.ComplementaryColors);
				});

			_settings.DragTransform.Active = true;

			_isDragging = true;
		}

		private void StopDragging()
		{
			_settings.DragTransform.Active = false;
			_isDragging = false;
		}

		public void LateTick()
		{
			if (!_isDragging)
			{
				return;
			}

			UpdatePosition();

			// Releasing the pointer ends the drag without writing to any slot. A slot emptied by
			// HandleSlotDragged is not restored here.
			if (!_input.Screen.Primary.IsActive)
			{
				StopDragging();
			}
		}

		private void UpdatePosition()
		{
			_settings.DragTransform.Position = _input.Screen.Primary.Position;
		}

		public void Dispose()
		{
			_troopPicker.OnUnitDragged -= HandleTroopPickerDragged;
			_unitSlotManager.OnSlotDragged -= HandleSlotDragged;
			_unitSlotManager.OnSlotDropped -= HandleSlotDropped;
		}
	}
}
