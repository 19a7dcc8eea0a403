/*
 * Drives the army creator's unit slots. It creates one UnitSlot per configured slot transform and
 * mirrors the ArmyReferenceBuilder's troops into them: size, cost, a locked, empty or filled
 * state, and an instantiated unit model for each filled slot. User edits from a slot's input
 * field, slider or upgrade toggle are written back to the builder, and its OnChanged event
 * triggers a fresh pass over the slots. Each LateTick moves the slots to their world transforms
 * projected onto the screen, and a new press outside any UI hides all sliders. Drag and drop are
 * forwarded to listeners as slot indices.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
  public class UnitSlotManager : ILateTickable, IInitializable, IDisposable
  {
    /// <summary>
    /// Raised with the slot index when a slot holding a troop of size above 0 is dragged; it may be
    /// left null.
    /// </summary>
    public Action<int> OnSlotDragged;
    /// <summary>
    /// Raised with the slot index on drop, before the slider is shown for that slot.
    /// </summary>
    public Action<int> OnSlotDropped;
    private ArmySelectorSettings _armySelectorSettings;
    private UnitSlotManager.Settings _settings;
    private ArmyReferenceBuilder _armyReferenceBuilder;
    private IFactionLookup _factionLookup;
    private ITreasury _treasury;
    private ILocalizationHandler _localizationHandler;
    private InputManager _inputManager;
    private ICameraLookup _cameraLookup;
    private List<UnitSlot> _slots;
    /// <summary>
    /// Keyed by slot index; holds the instantiated unit model for each filled slot. An entry is
    /// removed when its slot empties or its unit, faction or upgrade changes.
    /// </summary>
    private Dictionary<int, UnitSlotManager.AnimatedUnitContainer> _containers = new Dictionary<int, UnitSlotManager.AnimatedUnitContainer>();
    /// <summary>
    /// Remembers whether the primary press was active last frame, so a held press triggers
    /// HandleTap only once.
    /// </summary>
    private bool _wasPressing;

    [Inject]
    public UnitSlotManager(
      ArmySelectorSettings armySelectorSettings,
      UnitSlotManager.Settings settings,
      ArmyReferenceBuilder armyReferenceBuilder,
      IFactionLookup factionLookup,
      ITreasury treasury,
      ILocalizationHandler localizationHandler,
      UnitSlot.Factory slotFactory,
      InputManager inputManager,
      ICameraLookup cameraLookup)
    {
      if (armyReferenceBuilder == null)
        throw new ArgumentNullException(nameof (armyReferenceBuilder));
      if (factionLookup == null)
        throw new ArgumentNullException(nameof (factionLookup));
      if (treasury == null)
        throw new ArgumentNullException(nameof (treasury));
      if (localizationHandler == null)
        throw new ArgumentNullException(nameof (localizationHandler));
      if (slotFactory == null)
        throw new ArgumentNullException(nameof (slotFactory));
      if (inputManager == null)
        throw new ArgumentNullException(nameof (inputManager));
      this._armySelectorSettings = armySelectorSettings ?? throw new ArgumentNullException(nameof (armySelectorSettings));
      this._settings = settings ?? throw new ArgumentNullException(nameof (settings));
      // Clears any existing children of the slot parent, so only the slots created below sit under
      // it.
      _settings.Transform.DestroyAllChildren(false);
      this._armyReferenceBuilder = armyReferenceBuilder;
      this._factionLookup = factionLookup;
      this._treasury = treasury;
      this._localizationHandler = localizationHandler;
      _inputManager = inputManager;
      _cameraLookup = cameraLookup;
      this._slots = new List<UnitSlot>();
      // One slot per SlotTransforms entry. List indices therefore match both SlotTransforms and
      // the builder's troop indices.
      for (int index = 0; index < _settings.SlotTransforms.Length; ++index)
      {
        UnitSlot slot = slotFactory.Create();
        slot.Transform.Parent = _settings.Transform;
        slot.Empty();
        slot.OnClicked += HandleSlotClicked;
        slot.OnDragged += HandleSlotDragged;
        slot.OnDropped += HandleSlotDropped;
        slot.OnInputChanged += HandleSlotInputChanged;
        slot.OnSliderValueChanged += HandleSliderValueChanged;
        slot.OnUpgradeToggleValueChanged += HandleUpgradeToggleValueChanged;
        _slots.Add(slot);
      }
    }

    public void Initialize()
    {
      _armyReferenceBuilder.OnChanged += HandleArmyChanged;
      HandleArmyChanged();
    }

    public void Dispose() => _armyReferenceBuilder.OnChanged -= HandleArmyChanged;

    public void LateTick()
    {
      for (int index = 0; index < _slots.Count; ++index)
      {
        SongsOfConquest.Client.UI.ITransform slotTransform = _settings.SlotTransforms[index];
        Vector2 screenPosition = _cameraLookup.GetBrainCamera().WorldToScreenPoint(slotTransform.Position);
        int slotSide = ArmySelectorSettings.GetSlotSide(index);
        // A negative x size on the slot container means the layout is mirrored, so the side is
        // flipped.
        if (_settings.SlotContainerTransform.Size.x < 0.0)
          slotSide = -slotSide;
        bool isUnlocked = !IsLocked(index);
        // Unlocked slots are pushed horizontally by half the parent width minus 16, away from
        // their side. With a width of 200 and side 1, that is an x offset of -84. They are also
        // moved 8 down. Locked slots sit exactly on the projected point.
        Vector2 sideOffset = isUnlocked ? new Vector2(((_settings.Transform.Size.x * 0.5f) - 16f) * -slotSide, 0.0f) : Vector2.zero;
        _slots[index].Transform.Position = (Vector3) (screenPosition + sideOffset + (isUnlocked ? new Vector2(0.0f, -8f) : Vector2.zero));
      }
      // HandleTap runs only on the frame the press starts. While the press is held the method
      // returns early, and a release resets the flag.
      if (_inputManager.Screen.Primary.IsActive)
      {
        if (_wasPressing)
          return;
        HandleTap();
        _wasPressing = true;
      }
      else
        _wasPressing = false;
    }

    /// <summary>
    /// Walks every builder troop and indexes _slots with the same index, so TroopCount must not
    /// exceed the number of slots. A troop of size 0 or less leaves the slot locked or empty and
    /// destroys its model. Otherwise the slot is unlocked with the tooltip of a reused or newly
    /// created model.
    /// </summary>
    private void HandleArmyChanged()
    {
      for (int slot = 0; slot < _armyReferenceBuilder.TroopCount; ++slot)
      {
        TroopReference troop = _armyReferenceBuilder.GetTroop(slot);
        UnitSlot unitSlot = _slots[slot];
        unitSlot.Size = troop.Size;
        unitSlot.Cost = _treasury.GetCost(slot);
        if (troop.Size <= 0)
        {
          if (IsLocked(slot))
            unitSlot.Lock();
          else
            unitSlot.Empty();
          if (_containers.ContainsKey(slot))
          {
            _containers[slot].Transform.Destroy();
            _containers.Remove(slot);
          }
        }
        else
        {
          UnitSlotManager.AnimatedUnitContainer container = GetOrCreateContainer(slot, troop.FactionIndex, troop.UnitIndex, troop.UpgradeType);
          unitSlot.Unlock(container.Tooltip);
        }
      }
    }

    /// <summary>
    /// A slot counts as locked only when its troop size is exactly 0 and it lies on side 1.
    /// Negative sizes therefore show as empty, not locked.
    /// </summary>
    private bool IsLocked(int slotIndex) => _armyReferenceBuilder.GetTroop(slotIndex).Size == 0 && ArmySelectorSettings.GetSlotSide(slotIndex) == 1;

    private int GetUnitCost(int slot, IUnitDefinition unit, int size)
    {
      float costMultiplier = unit.FactionIndex == _armyReferenceBuilder.GetFaction() ? 1f : _armySelectorSettings.MercenaryCostMultiplier;
      return Mathf.RoundToInt((float) unit.Cost.GetAmount(ResourceType.Gold) * size * costMultiplier);
    }

    private void HandleSlotClicked(UnitSlot slot)
    {
      int slotIndex = _slots.IndexOf(slot);
      TryShowSlider(slotIndex);
    }

    private void TryShowSlider(int slotIndex)
    {
      HideAllSliders();
      // The slider opens at the current size, with a minimum of 1 and a maximum of the largest of
      // the current size, 2 and the treasury's limit for that slot. For example, size 5 with a
      // limit of 3 gives a maximum of 5.
      _slots[slotIndex].ShowSlider(_armyReferenceBuilder.GetTroop(slotIndex).Size, 1, Mathf.Max(_armyReferenceBuilder.GetTroop(slotIndex).Size, 2, _treasury.GetMaximumSlotCount(slotIndex)));
      // Moves the slot to the end of its siblings so the open slider is drawn above the other
      // slots.
      _slots[slotIndex].Transform.MakeLastSibling();
    }

    private void HandleSlotInputChanged(UnitSlot slot, int value)
    {
      int slotIndex = _slots.IndexOf(slot);
      SetSlotSize(slotIndex, value);
    }

    private void HandleSliderValueChanged(UnitSlot slot, float value)
    {
      int slotIndex = _slots.IndexOf(slot);
      // The slider's float value is rounded to a whole troop size.
      SetSlotSize(slotIndex, Mathf.RoundToInt(value));
    }

    private void HandleUpgradeToggleValueChanged(UnitSlot slot, bool upgraded)
    {
      int slotIndex = _slots.IndexOf(slot);
      TroopReference troop = _armyReferenceBuilder.GetTroop(slotIndex);
      // Only two states are used: upgrade II when the toggle is on, no upgrade when it is off.
      // When HandleArmyChanged next runs, the model is rebuilt because GetOrCreateContainer
      // compares the upgrade type.
      troop.UpgradeType = upgraded ? TroopUpgradeType.II : TroopUpgradeType.None;
      _armyReferenceBuilder.SetTroop(slotIndex, troop);
    }

    private void SetSlotSize(int slot, int value)
    {
      TroopReference troop = _armyReferenceBuilder.GetTroop(slot);
      // Builds a TroopReference from the existing troop and the new value and stores it back in
      // the builder.
      _armyReferenceBuilder.SetTroop(slot, new TroopReference(troop, value));
    }

    private void HideAllSliders()
    {
      for (int index = 0; index < _slots.Count; ++index)
        _slots[index].HideSlider();
    }

    private void HandleTap()
    {
      // Presses over UI are ignored, so interacting with a slot or its slider does not close the
      // sliders.
      if (_inputManager.Screen.Primary.IsOverUI)
        return;
      HideAllSliders();
    }

    private void HandleSlotDragged(UnitSlot slot)
    {
      int index = _slots.IndexOf(slot);
      // Empty slots cannot start a drag, and listeners are not notified.
      if (_armyReferenceBuilder.GetTroop(index).Size <= 0)
        return;
      Action<int> onSlotDragged = OnSlotDragged;
      if (onSlotDragged == null)
        return;
      onSlotDragged(index);
    }

    private void HandleSlotDropped(UnitSlot slot)
    {
      int slotIndex = _slots.IndexOf(slot);
      Action<int> onSlotDropped = OnSlotDropped;
      if (onSlotDropped != null)
        onSlotDropped(slotIndex);
      TryShowSlider(slotIndex);
    }

    private UnitSlotManager.AnimatedUnitContainer GetOrCreateContainer(
      int slot,
      int factionIndex,
      int unitIndex,
      TroopUpgradeType upgradeType)
    {
      // The existing model is kept only when faction, unit and upgrade type all match. Otherwise
      // it is destroyed and replaced.
      if (_containers.ContainsKey(slot))
      {
        UnitSlotManager.AnimatedUnitContainer container = _containers[slot];
        if (container.Reference.FactionIndex == factionIndex && container.Reference.UnitIndex == unitIndex && container.Reference.UpgradeType == upgradeType)
          return container;
        container.Transform.Destroy();
        _containers.Remove(slot);
      }
      UnitSlotManager.AnimatedUnitContainer newContainer = CreateContainer(factionIndex, unitIndex, upgradeType);
      newContainer.Transform.Parent = _settings.SlotTransforms[slot];
      // The model is offset by -0.1 on local z, and its size is set with x at -1, mirroring it
      // horizontally.
      newContainer.Transform.LocalPosition = Vector3.back * 0.1f;
      newContainer.Transform.Size = new Vector3(-1f, 1f, 1f);
      _containers.Add(slot, newContainer);
      return newContainer;
    }

    private UnitSlotManager.AnimatedUnitContainer CreateContainer(
      int factionIndex,
      int unitIndex,
      TroopUpgradeType upgradeType)
    {
      // The size-0 reference is used only to look up the unit definition and prefab. It is stored
      // as Reference so GetOrCreateContainer can compare against it later.
      TroopReference troop = new TroopReference(factionIndex, unitIndex, 0, upgradeType);
      IUnitDefinition unit = _factionLookup.GetUnit(troop);
      GameObject gameObject = UnityEngine.Object.Instantiate(_factionLookup.GetUnitVisualDefinition(unit).Prefab);
      // Wraps the instantiated prefab in a UnityTransform so it can be parented, positioned and
      // destroyed through ITransform.
      SongsOfConquest.Client.UI.UnityTransform unityTransform = gameObject.AddComponent<SongsOfConquest.Client.UI.UnityTransform>();
      return new UnitSlotManager.AnimatedUnitContainer()
      {
        Tooltip = unit.GetTooltip(_localizationHandler),
        Transform = unityTransform,
        Unit = unit,
        Reference = troop
      };
    }

    private struct AnimatedUnitContainer
    {
      public TooltipDescription Tooltip;
      public SongsOfConquest.Client.UI.ITransform Transform;
      public IUnitDefinition Unit;
      public TroopReference Reference;
    }

    public class Settings
    {
      public SongsOfConquest.Client.UI.IUITransform Transform;
      public SongsOfConquest.Client.UI.ITransform SlotContainerTransform;
      /// <summary>
      /// One entry per slot. Each is the world anchor that a slot follows on screen and the parent
      /// of that slot's unit model.
      /// </summary>
      public SongsOfConquest.Client.UI.ITransform[] SlotTransforms;
    }
  }
}
