/*
 * Opens the pause menu when a UI button is clicked. The installer sits on the button's GameObject
 * and hands that UIButton to OptionsButton. It also registers OptionsButton under its interfaces,
 * so the container calls Initialize, which subscribes to the click, and Dispose, which
 * unsubscribes.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Options
{
    [RequireComponent(typeof(UIButton))]
    public class OptionsButtonInstaller : MonoInstaller<OptionsButtonInstaller>
    {
        public override void InstallBindings()
        {
            // This IUIButton binding is limited to OptionsButton, so other classes resolved from
            // this container do not receive this button.
            Container.Bind<IUIButton>().FromInstance(GetComponent<UIButton>()).AsSingle().WhenInjectedInto<OptionsButton>();
            // NonLazy creates the instance at install time, even though nothing requests it, so
            // the click subscription exists from the start.
            Container.BindInterfacesAndSelfTo<OptionsButton>().AsSingle().NonLazy();
        }
    }

    public class OptionsButton : IInitializable, System.IDisposable
    {
        private IUIButton _button;
        private IMenuSystem _menuSystem;

        [Inject]
        public OptionsButton(IUIButton button, IMenuSystem menuSystem)
        {
            _button = button;
            _menuSystem = menuSystem;
        }

        public void Initialize()
        {
            _button.OnClicked += HandleButtonClicked;
        }

        public void Dispose()
        {
            _button.OnClicked -= HandleButtonClicked;
            _button = null;
            _menuSystem = null;
        }

        private void HandleButtonClicked()
        {
            _menuSystem.ShowPause(true);
        }
    }
}
