using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Gamepad
{
    /// <summary>
    /// Binds the gamepad controls overlay that the menu system opens, and the handler that blocks
    /// the game with a popup while the gamepad in use is disconnected.
    /// </summary>
    public class GamepadMenuInstaller : MonoInstaller<GamepadMenuInstaller>
    {
        [SerializeField] private GamepadControlsMenu _gamepadControlsMenu;

        public override void InstallBindings()
        {
            Container.Bind<IGamepadControlsMenu>().FromInstance(_gamepadControlsMenu).AsSingle();
            Container.BindInterfacesTo<GamepadDisconnectHandler>().AsSingle();
        }
    }
}
