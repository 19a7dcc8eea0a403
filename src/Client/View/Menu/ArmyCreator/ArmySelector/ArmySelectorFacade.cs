/*
 * Front end of the army selection menu. It fans a single layout choice out to both the slot Layout
 * and the name banner, and it answers treasury questions about cost and capacity. Its Active
 * property also shows or hides the army slots through Layout, because those slots are toggled
 * separately from this game object.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public class ArmySelectorFacade :
        MonoBehaviour
        , IArmySelectorFacade
        , IMenu
    {
        private Layout _layout = null;
        private ArmyCreatorBanner _banner = null;
        private ITreasury _treasury = null;

        public bool ShowOnStart => false;

        [Inject]
        public void Construct(
            Layout layout,
            ArmyCreatorBanner banner,
            ITreasury treasury)
        {
            _layout = layout;
            _banner = banner;
            _treasury = treasury;
        }

        /// <summary>
        /// Each value maps to the value of the same name on both Layout and the banner. A value not
        /// listed here changes neither of them.
        /// </summary>
        public void UpdateLayout(ArmySelectorLayout layout)
        {
            switch (layout)
            {
                case ArmySelectorLayout.Attacker:
                    _layout.UpdateLayout(Layout.LayoutType.Attacker);
                    _banner.UpdateLayout(ArmyCreatorBanner.LayoutType.Attacker);
                    break;

                case ArmySelectorLayout.Defender:
                    _layout.UpdateLayout(Layout.LayoutType.Defender);
                    _banner.UpdateLayout(ArmyCreatorBanner.LayoutType.Defender);
                    break;

                case ArmySelectorLayout.Online:
                    _layout.UpdateLayout(Layout.LayoutType.Online);
                    _banner.UpdateLayout(ArmyCreatorBanner.LayoutType.Online);
                    break;
            }
        }

        /// <summary>
        /// A balance of exactly zero still counts as affordable. Only a negative amount left, such
        /// as -1, fails.
        /// </summary>
        public bool CanAffordArmy()
        {
            return _treasury.GetCurrentAmountLeft() >= 0;
        }

        public bool Active 
        { 
            get => gameObject.activeSelf; 
            set 
            {
                // The slot row is switched through Layout together with this object, in the same
                // direction, so the slots never stay visible after the menu is hidden.
                if (value)
                {
                    _layout.Show();
                    gameObject.SetActive(true);
                }
                else
                {
                    _layout.Hide();
                    gameObject.SetActive(false);
                }
            }
        }
        public int TotalTreasuryCapacity => _treasury.GetTreasuryCapacity();

        public void OnOpened()
        {

        }

        public void OnClosed()
        {

        }
    }
}
