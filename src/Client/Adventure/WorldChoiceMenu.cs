/*
 * Shows a choice popup whose buttons are cloned from a hidden template and whose result comes back
 * through an Async of two indices. Every open first closes any earlier popup, which destroys its
 * buttons and completes its pending Async with (-1, -1); ForceClose does the same from outside. A
 * click closes the popup and completes the Async with the indices captured for that button.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Choice popup on the map: one button per option. The result holds the index of the pressed
    /// button among all buttons and the index of its option within its own list.
    /// </summary>
    public class WorldChoiceMenu : MonoBehaviour, IWorldChoiceMenu
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _bodyText;
        [SerializeField] private UITransform _buttonParent;
        [SerializeField] private UIButton _buttonPrefab;

        [Inject] private ILocalizationHandler _localizationHandler;

        private readonly List<UIButton> _buttons = new List<UIButton>();
        private Async<(int, int)> _async;

        private void Awake()
        {
            // The template stays inactive; AddButton activates each clone.
            _container.gameObject.SetActive(false);
            _buttonPrefab.gameObject.SetActive(false);
        }

        public Async<(int selectedIndex, int dataIndex)> ShowMenu(ICommanderState commanderState, string header, string body, List<string> buttons)
        {
            Open(header, body);
            for (int i = 0; i < buttons.Count; i++)
            {
                // Plain text options use the same number for both indices: the third button yields
                // (2, 2).
                AddButton(buttons[i], i);
            }

            return _async;
        }

        public Async<(int selectedIndex, int buttonIndex)> ShowMenuAtPoint(int commanderId, string header, string body, List<RuntimeRewardDataContainer> rewards, List<RuntimePenaltyDataContainer> penalties)
        {
            Open(header, body);
            // Null lists count as empty. Rewards come first, then penalties, each numbered from 1
            // in its label but from 0 as data index: 2 rewards and 1 penalty give buttons (0, 0),
            // (1, 1) and (2, 0).
            for (int i = 0; i < (rewards?.Count ?? 0); i++)
            {
                AddButton(_localizationHandler.GetText("Adventure/WorldChoiceMenu/Reward", i + 1), i);
            }

            for (int i = 0; i < (penalties?.Count ?? 0); i++)
            {
                AddButton(_localizationHandler.GetText("Adventure/WorldChoiceMenu/Penalty", i + 1), i);
            }

            return _async;
        }

        public void ForceClose()
        {
            Close((-1, -1));
        }

        private void Open(string header, string body)
        {
            // A pending result from an earlier popup completes with (-1, -1) before the new Async
            // replaces it.
            Close((-1, -1));
            _headerText.Text = header;
            _bodyText.Text = body;
            _container.gameObject.SetActive(true);
            _async = new Async<(int, int)>();
        }

        private void AddButton(string text, int dataIndex)
        {
            UIButton button = Instantiate(_buttonPrefab, _buttonParent.transform);
            // The index among all buttons is read before the add and captured per button for its
            // click handler.
            int selectedIndex = _buttons.Count;
            button.name = "Choice" + selectedIndex;
            button.Text = text;
            button.gameObject.SetActive(true);
            button.OnClicked += () => Close((selectedIndex, dataIndex));
            _buttons.Add(button);
        }

        private void Close((int, int) result)
        {
            foreach (UIButton button in _buttons)
            {
                Destroy(button.gameObject);
            }

            _buttons.Clear();
            _container.gameObject.SetActive(false);
            // Closing when nothing is pending only removes the buttons and hides the container.
            if (_async == null)
            {
                return;
            }

            // _async is cleared before completing, so a continuation that opens the menu again
            // keeps the new Async it creates.
            var async = _async;
            _async = null;
            async.Complete(result);
        }
    }
}
