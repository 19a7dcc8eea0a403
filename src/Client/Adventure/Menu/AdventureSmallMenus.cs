/*
 * Holds three small adventure widgets, each of which hands its outcome back through an Async or an
 * event. TeleportMenu clones a button for every position. A pick completes it with (false, index)
 * and cancel completes it with (true, -1), and both destroy the clones and hide the menu.
 * RallyPointInteractionMenu keeps a recruitment pool and interactor id until Close completes its
 * Async. PurchaseButton works out once in Setup whether it can be clicked, and raises
 * OnClickedPurchase with its cost only then.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Menu
{
    // Lets the player pick one of the teleport destinations (a button each, named by its tile), or cancel.
    public class TeleportMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _cancelButton;
        [SerializeField] private UITransform _destinationParent;
        [SerializeField] private UIButton _destinationPrefab;

        /// <summary>
        /// The Async completes with whether the menu was canceled and the index into Positions,
        /// which is -1 on cancel.
        /// </summary>
        private Async<(bool wasCanceled, int teleportChoiceIndex)> _async;

        public Vector2Int[] Positions { get; private set; } = Array.Empty<Vector2Int>();
        public int MapEntityId { get; private set; } = -1;
        /// <summary>
        /// False before the first Show and after Finish, so Choose and Cancel are ignored then.
        /// </summary>
        public bool IsOpen => _async != null && !_async.IsCompleted;

        private void Awake()
        {
            if (_cancelButton != null)
            {
                _cancelButton.OnClicked += Cancel;
            }
        }

        public Async<(bool wasCanceled, int teleportChoiceIndex)> Show(Vector2Int[] positions, int mapEntityId)
        {
            // A null array becomes empty, so no destination buttons are made and only Cancel can
            // finish the menu.
            Positions = positions ?? Array.Empty<Vector2Int>();
            MapEntityId = mapEntityId;
            _async = new Async<(bool wasCanceled, int teleportChoiceIndex)>();
            gameObject.SetActive(true);
            // The template stays inactive and only its clones are shown.
            _destinationPrefab.gameObject.SetActive(false);
            for (int i = 0; i < Positions.Length; i++)
            {
                // Copies the loop variable so each button's lambda keeps its own index instead of
                // sharing i.
                int index = i;
                UIButton button = Instantiate(_destinationPrefab, _destinationParent.transform);
                button.name = "Destination" + index;
                // For example, position (3, 7) is labelled "3, 7".
                button.Text = $"{Positions[index].x}, {Positions[index].y}";
                button.gameObject.SetActive(true);
                button.OnClicked += () => Choose(index);
            }
            return _async;
        }

        public void Choose(int index)
        {
            // Ignores out-of-range indexes, such as 4 with 3 positions, and calls made after the
            // menu has finished.
            if (IsOpen && index >= 0 && index < Positions.Length)
            {
                Finish(false, index);
            }
        }

        public void Cancel()
        {
            if (IsOpen)
            {
                Finish(true, -1);
            }
        }

        private void Finish(bool canceled, int index)
        {
            // Passing true also finds inactive buttons under the parent.
            foreach (UIButton button in _destinationParent.GetComponentsInChildren<UIButton>(true))
            {
                Destroy(button.gameObject);
            }
            gameObject.SetActive(false);
            // The menu is hidden before Complete, so a continuation that calls Show again reopens
            // it.
            _async.Complete((canceled, index));
        }
    }

    // The menu of a rally point: its recruitment pool, open until closed.
    public class RallyPointInteractionMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _closeButton;

        private Async _async;

        public IRecruitmentPoolComponent RecruitmentPool { get; private set; }
        public int InteractorId { get; private set; } = -1;

        private void Awake()
        {
            if (_closeButton != null)
            {
                _closeButton.OnClicked += Close;
            }
        }

        public Async Show(IRecruitmentPoolComponent recruitmentPool, int interactorId)
        {
            RecruitmentPool = recruitmentPool;
            InteractorId = interactorId;
            _async = new Async();
            gameObject.SetActive(true);
            return _async;
        }

        public void Close()
        {
            gameObject.SetActive(false);
            // Close always hides the menu, but it completes the Async only once, and not at all
            // before the first Show.
            if (_async != null && !_async.IsCompleted)
            {
                _async.Complete();
            }
        }
    }

    // A buy or sell button with its price; buying needs the team to afford it.
    public class PurchaseButton : MonoBehaviour
    {
        [SerializeField] private UIButton _button;
        [SerializeField] private UITextMesh _costText;

        private Cost _cost;

        public event Action<Cost> OnClickedPurchase;

        public bool Interactable { get; private set; }
        public string Tooltip { get; private set; }

        private void Awake()
        {
            if (_button != null)
            {
                _button.OnClicked += HandleClicked;
            }
        }

        public void Setup(Cost cost, ITeamResourcesState resources, bool disabled, string tooltip)
        {
            // The button is clickable only when it is not disabled, has a cost, and either has no
            // resources to check or can afford the cost. For example, disabled false with a cost
            // and null resources gives a clickable button.
            Show(cost, !disabled && cost != null && (resources == null || resources.CanAffordCost(cost)), tooltip);
        }

        public void Setup(Cost cost, bool disabled, string tooltip)
        {
            // This overload skips the affordability check.
            Show(cost, !disabled && cost != null, tooltip);
        }

        private void Show(Cost cost, bool interactable, string tooltip)
        {
            _cost = cost;
            Interactable = interactable;
            Tooltip = tooltip;
            if (_button != null)
            {
                _button.Interactable = interactable;
            }

            if (_costText != null)
            {
                // A null cost shows an empty text.
                _costText.Text = cost?.ToString() ?? string.Empty;
            }
        }

        private void HandleClicked()
        {
            // Clicks that arrive while the button is not interactable are dropped.
            if (Interactable)
            {
                OnClickedPurchase?.Invoke(_cost);
            }
        }
    }
}
