/*
 * Shows one group of map entities that share blueprint and level, with the group's count,
 * portrait, pluralized name and upgrade level. Clicking the button moves the camera to the member
 * at _currentCycleIndex and advances that index, wrapping at the end. Pointer selection of the
 * button also moves the camera to that member. The global gamepad hotkey acts only while this
 * button is focused: it selects the member and raises OnSelectedEntity, which the owning category
 * row forwards so the menu hides. SetEntity supplies the data and resets the cycle.
 */
using System;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.InputManagement;
using UnityEngine.EventSystems;
using System.Linq;

namespace SongsOfConquest.Client.Adventure
{
    public class KingdomEntityOverviewClaimedEntry : MonoBehaviour
    {
        [SerializeField]
        private UIImage _icon;
        [SerializeField]
        private UITextMesh _amount;
        [SerializeField]
        private UITextMesh _text;
        [SerializeField]
        private UITextMesh _level;
        [SerializeField]
        private UIButton _button;

        [Inject]
        private ILocalizationHandler _localization;
        [Inject]
        private IClientAdventureFacade _adventureFacade;
        [Inject]
        private ICameraController _cameraController;
        [Inject]
        private ICartographyConverter _converter;
        [Inject]
        private ISelectionHandler _selectionHandler;
        [Inject]
        private IInputManager _inputManager;

        public UIButton Button { get => _button; }

        public event Action OnSelectedEntity;

        /// <summary>
        /// Members of the group, set by SetEntity. Every handler returns early while this is null
        /// or empty.
        /// </summary>
        private IMapEntity[] _mapEntities;
        private UISelectionProxy _selectionProxy;
        /// <summary>
        /// Index of the member the next click or hotkey targets. The wrap after each click keeps it
        /// inside the array.
        /// </summary>
        private int _currentCycleIndex;

        private void OnEnable()
        {
            _button.OnClicked += HandleButtonClicked;

            // AddComponentIfMissing keeps repeated enables from stacking proxies on the same
            // button.
            _selectionProxy = _button.gameObject.AddComponentIfMissing<UISelectionProxy>();
            _selectionProxy.OnSelect += HandleSelected;
            // The callback registered here is removed by Unregister(this) in OnDisable.
            _inputManager.AddInputCallback(InputLevel.Global, InputActions.Gamepad.UIExtraButton1, HandleSelectHotkey);
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleButtonClicked;
            _selectionProxy.OnSelect -= HandleSelected;
            _inputManager.Unregister(this);
            // Clears the category row's subscription, which SetCategory adds again on the next
            // fill.
            OnSelectedEntity = null;
        }

        private void HandleSelectHotkey()
        {
            // The hotkey is global, so every enabled entry receives it; only the focused one acts.
            if(EventSystem.current.currentSelectedGameObject != _button.gameObject)
            {
                return;
            }

            if(_mapEntities == null || _mapEntities.Length == 0)
            {
                return;
            }

            // Uses the index as clicks left it, which is the member the next click would move to.
            // With three members and one click, it picks the second.
            var currentEntity = _mapEntities[_currentCycleIndex];
            _selectionHandler.Select(currentEntity, SelectionSource.Unknown);
            OnSelectedEntity?.Invoke();
        }

        private void HandleSelected(UISelectionProxy proxy, BaseEventData eventData)
        {
            if (_mapEntities == null || _mapEntities.Length == 0)
            {
                return;
            }

            var currentEntity = _mapEntities[_currentCycleIndex];

            // The camera moves on selection only in pointer mode.
            if (_inputManager.CurrentInputMode == InputMode.Pointer)
            {
                _cameraController.MoveToPosition(_converter.PointToWorld(currentEntity.Position.ToInt2()).ToVector3(), isMovingFromRight: false);
            }
        }

        private void HandleButtonClicked()
        {
            if (_mapEntities == null || _mapEntities.Length == 0)
            {
                return;
            }

            var currentEntity = _mapEntities[_currentCycleIndex];
            _cameraController.MoveToPosition(_converter.PointToWorld(currentEntity.Position.ToInt2()).ToVector3(), isMovingFromRight: false);

            // With three members, clicks visit indices 0, 1 and 2, then the index wraps back to 0.
            _currentCycleIndex++;

            if(_currentCycleIndex >= _mapEntities.Length)
            {
                _currentCycleIndex = 0;
            }
        }

        public void SetEntity(IMapEntity[] mapEntities)
        {
            _mapEntities = mapEntities;
            // Reset so a reused entry starts cycling from the first member.
            _currentCycleIndex = 0;

            _amount.Text = mapEntities.Length != 0 ? mapEntities.Length.ToString() : string.Empty;

            // First() throws on an empty array; groups built by the category row always hold at
            // least one entity.
            var firstEntity = mapEntities.First();

            _icon.Sprite = _adventureFacade.MapEntities.GetBlueprint(firstEntity.BlueprintId).Portrait;
            // The name is pluralized by the member count.
            _text.Text = _localization.GetPluralText(firstEntity.NameKey, mapEntities.Length);

            var upgradeText = string.Empty;
            // Entities without a level component leave the level text empty.
            if (firstEntity.TryGetComponent<ILevelComponent>(out var levelComponent))
            {
                var upgradeCount = (levelComponent.Level, levelComponent.MaxLevel);
                upgradeText = _localization.GetText("Adventure/KingdomTroopOverview/TownUpgrades", upgradeCount);
            }
            _level.Text = upgradeText;
        }
    }
}
