/*
 * One row of the troop overview for a single unit type. It shows the troop icon, the unit's
 * localized name, how many can be bought and the reference's size, and it cycles through entities
 * the same way the claimed entry does. Clicking steps the camera through _mapEntities, wrapping at
 * the end, and pointer selection moves the camera to the current entity. The global gamepad hotkey
 * selects that entity and raises OnSelectedEntity, but only while this row's button has focus.
 * SetTroop supplies the data and resets the cycle.
 */
using System;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Color = UnityEngine.Color;

namespace SongsOfConquest.Client.Adventure
{
    public class KingdomTroopOverviewIncomeEntry : MonoBehaviour
    {
        [SerializeField]
        private UIImage _icon;
        [SerializeField]
        private UITextMesh _text;
        [SerializeField]
        private UITextMesh _amount;
        [SerializeField]
        private UIButton _button;

        [Inject]
        private IFactionLookup _factionLookup;
        [Inject]
        private ILocalizationHandler _localization;
        [Inject]
        private ICameraController _cameraController;
        [Inject]
        private ICartographyConverter _converter;
        [Inject]
        private IMenuIconFactory _menuIconFactory;
        [Inject]
        private ISelectionHandler _selectionHandler;
        [Inject]
        private IInputManager _inputManager;

        public UIButton Button { get => _button; }

        public event Action OnSelectedEntity;

        /// <summary>
        /// Index of the entity the next click or hotkey targets; the wrap after each click keeps it
        /// inside _mapEntities.
        /// </summary>
        private int _currentCycleIndex;
        /// <summary>
        /// Set by SetTroop. Every handler returns early while it is null or empty.
        /// </summary>
        private IMapEntity[] _mapEntities;
        private UISelectionProxy _selectionProxy;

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

            // Drops all subscribers when the row is disabled.
            OnSelectedEntity = null;
        }

        private void HandleSelectHotkey()
        {
            // The hotkey is global, so every enabled row receives it; only the focused one acts.
            if (EventSystem.current.currentSelectedGameObject != _button.gameObject)
            {
                return;
            }

            if (_mapEntities == null || _mapEntities.Length == 0)
            {
                return;
            }

            // Uses the index as clicks left it. With two entities and one click, it selects the
            // second.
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
            if(_inputManager.CurrentInputMode == InputMode.Pointer)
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

            // With two entities, clicks visit indices 0 and 1, then the index wraps back to 0.
            _currentCycleIndex++;

            if(_currentCycleIndex >= _mapEntities.Length)
            {
                _currentCycleIndex = 0;
            }
        }

        public void SetTroop(TroopReference reference, int unitsAvailableForPurchase, IMapEntity[] mapEntities)
        {
            _mapEntities = mapEntities;
            // Reset so a reused row starts cycling from the first entity.
            _currentCycleIndex = 0;

            _icon.Sprite = _menuIconFactory.GetTroopIcon();
            _text.Text = _localization.GetText(_factionLookup.GetUnit(reference).NameKey);
            // For example, 4 available and a reference size of 2 give "4", coloured white,
            // followed by "(+2)".
            _amount.Text = $"{unitsAvailableForPurchase.ToString().Color(Color.white)} (+{reference.Size})";
        }
    }
}
