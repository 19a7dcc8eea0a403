/*
 * Front end of the faction selection menu. It relays clicks from FactionButtonManager to
 * OnFactionSelected and sets the name banner for the chosen side. Dependencies arrive by field
 * injection. Zenject calls Initialize afterwards, which subscribes to the button manager, and
 * Dispose removes that subscription. The menu is shown on start and is shown or hidden by toggling
 * its game object.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector
{
    public class FactionSelectorFacade :
        MonoBehaviour
        , IFactionSelectorFacade
        , IMenu
        , IInitializable
        , System.IDisposable
    {
        /// <summary>
        /// Field injection fills these after construction, so they can be used from Initialize
        /// onward but not in the constructor.
        /// </summary>
        [Inject] private FactionButtonManager _buttonManager = null;

        [Inject] private ArmyCreatorBanner _banner = null;

        public System.Action<int> OnFactionSelected { get; set; }

        public bool ShowOnStart => true;

        [Inject]
        public FactionSelectorFacade()
        {

        }

        public void Initialize()
        {
            if (_buttonManager == null)
            {
                throw new System.ArgumentNullException($"{nameof(_buttonManager)} not injected properly");
            }

            // Subscribing here rather than in the constructor is needed because the injected
            // fields are not yet set while the constructor runs.
            _buttonManager.OnFactionClicked += HandleFactionSelected;
        }

        private void HandleFactionSelected(int factionIndex)
        {
            OnFactionSelected.SafeInvoke(factionIndex);
        }

        /// <summary>
        /// Only the banner changes here. A value not listed leaves the banner as it was.
        /// </summary>
        public void UpdateLayout(FactionSelectorLayout layout)
        {
            switch (layout)
            {
                case FactionSelectorLayout.Attacker:
                    _banner.UpdateLayout(ArmyCreatorBanner.LayoutType.Attacker);
                    break;

                case FactionSelectorLayout.Defender:
                    _banner.UpdateLayout(ArmyCreatorBanner.LayoutType.Defender);
                    break;

                case FactionSelectorLayout.Online:
                    _banner.UpdateLayout(ArmyCreatorBanner.LayoutType.Online);
                    break;
            }
        }

        public void Dispose()
        {
            _buttonManager.OnFactionClicked -= HandleFactionSelected;
        }

        public bool Active 
        { 
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value); 
        }

        public void OnOpened()
        {

        }

        public void OnClosed()
        {

        }
    }

    public class FactionSelectorInstaller : MonoInstaller<FactionSelectorInstaller>
    {
        public override void InstallBindings()
        {
            // BindInterfacesAndSelfTo also registers IInitializable and System.IDisposable, which
            // is how Initialize and Dispose get called. The component is added to this installer's
            // game object.
            Container.BindInterfacesAndSelfTo<FactionSelectorFacade>()
                .FromNewComponentOn(gameObject)
                .AsSingle()
                .NonLazy();
        }
    }
}
