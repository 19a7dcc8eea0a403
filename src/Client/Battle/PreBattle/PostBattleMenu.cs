/*
 * Shows an adventure battle's result and loot until the player confirms. Confirming hides the menu
 * and raises OnHidePostBattle with Finalized.
 */
using System;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.PreBattle
{
    // The screen after an adventure battle: shows the result until the player confirms.
    public class PostBattleMenu : MonoBehaviour
    {
        public enum HideAction
        {
            Closed,
            Finalized
        }

        [SerializeField] private UIButton _confirmButton;
        [SerializeField] private Client.Menu.PostBattleLootContainer _lootContainer;

        public event Action<HideAction> OnHidePostBattle;

        public IBattleResult Result { get; private set; }

        private void Awake()
        {
            if (_confirmButton != null)
            {
                // Clicks are only wired when a confirm button is assigned.
                _confirmButton.OnClicked += HandleConfirmClicked;
            }
        }

        public void Show(IBattleResult result)
        {
            Result = result;
            gameObject.SetActive(true);
            // Needs a non-null result and an assigned loot container.
            _lootContainer.Show(result.Loot);
        }

        public void Hide()
        {
            // Hiding directly raises no event; only a confirm reports Finalized.
            gameObject.SetActive(false);
        }

        // Confirming finalizes the battle: the menu closes and says so.
        public void HandleConfirmClicked()
        {
            // A confirm that arrives after the menu is already hidden is ignored, so Finalized is
            // raised at most once per showing.
            if (!gameObject.activeSelf)
            {
                return;
            }

            Hide();
            OnHidePostBattle?.Invoke(HideAction.Finalized);
        }
    }
}
