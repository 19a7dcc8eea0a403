/*
 * Clicking a UI button opens or closes a scene debugger window. The installer binds the UIButton
 * on the same GameObject and a serialized window type so that only AIDebuggerButton receives them.
 * It then creates that handler as an eager singleton. The handler subscribes to the button's click
 * in Initialize and unsubscribes in Dispose. Initialize also opens the window at once when the AI
 * option debugger is set to start enabled.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Debug;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
    public class AIDebuggerButtonInstaller : MonoInstaller<AIDebuggerButtonInstaller>
    {

        [SerializeField]
        private SceneDebuggerWindowType _windowToToggle;

        public override void InstallBindings()
        {
            // WhenInjectedInto restricts this binding and the next to AIDebuggerButton, so other
            // classes in the container do not receive this button or window type.
            Container.Bind<IUIButton>().FromInstance(GetComponent<UIButton>()).AsSingle().WhenInjectedInto<AIDebuggerButton>();
            Container.BindInstance(_windowToToggle).AsSingle().WhenInjectedInto<AIDebuggerButton>();

            // BindInterfacesAndSelfTo exposes the handler as IInitializable and IDisposable, so
            // Zenject calls Initialize and Dispose. NonLazy builds it at install time rather than
            // on first request.
            Container.BindInterfacesAndSelfTo<AIDebuggerButton>().AsSingle().NonLazy();
        }
    }

    public class AIDebuggerButton : IInitializable, IDisposable
    {

        private IUIButton _button;

        private SceneDebuggerWindowType _windowToToggle;
        private ISceneDebuggerWindowManager _sceneDebuggerWindowManager;

        private readonly IGame _game;

        public AIDebuggerButton(IUIButton button, SceneDebuggerWindowType windowToToggle, ISceneDebuggerWindowManager sceneDebuggerWindowManager, IGame game)
        {
            _button = button;
            _windowToToggle = windowToToggle;
            _sceneDebuggerWindowManager = sceneDebuggerWindowManager;
            _game = game;
        }

        public void Initialize()
        {
            _button.OnClicked += HandleButtonClicked;

            _button.Active = _game.server != null;

            if (AbstractAiOptionDebugger.StartWithOptionDebuggerEnabled())
            {
                _sceneDebuggerWindowManager.OpenWindow(_windowToToggle);
            }

            _button.Active = false;
        }

        public void Dispose()
        {
            // Removing the handler with the same method reference detaches it from the button's
            // event.
            _button.OnClicked -= HandleButtonClicked;
            _button = null;
        }

        private void HandleButtonClicked()
        {
            // An open window is closed and the method returns early; otherwise the window is
            // opened.
            if (_sceneDebuggerWindowManager.IsWindowOpen(_windowToToggle))
            {
                _sceneDebuggerWindowManager.CloseWindow(_windowToToggle);
                return;
            }

            _sceneDebuggerWindowManager.OpenWindow(_windowToToggle);
        }
    }
}
