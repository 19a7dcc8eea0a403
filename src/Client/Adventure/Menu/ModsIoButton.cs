using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using Fennelia.Networking;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu
{
    public class ModsIoButton : MonoBehaviour
    {
        [SerializeField] private UIButton _button;
        
        [Inject] private IMenuSystem _menuSystem;
        [Inject] private IGame  _game;
        
        private void Start()
        {
            // Online sessions get no button at all; destroying here also runs OnDestroy, which
            // unsubscribes a handler that was never added, which a C# event allows.
            if (_game.isOnline)
            {
                Destroy(gameObject);
                return;
            }
            
            //Bind to button events
            _button.OnClicked += OnButtonClicked;
        }

        private void OnDestroy()
        {
            //Unbind from button events
            _button.OnClicked -= OnButtonClicked;
        }
        
        private void OnButtonClicked()
        {
            // The mods scene loads without a loading screen, and the bound ReturnScene
            // tells it to go back to the main menu when closed.
            _menuSystem.SceneLoader.Load(
                MainMenuSceneType.ModManager,
                SceneLoaderOptions.NoLoadingScreen,
                container =>
                {
                    container.BindInstance(new ReturnScene(MainMenuSceneType.MainMenu));
                }
            );
        }
    }
}
