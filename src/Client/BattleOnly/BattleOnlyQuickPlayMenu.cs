using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// The battlegrounds menu: the army creator opens from it for a hotseat battle, a battle
    /// against the computer or an online battle.
    /// </summary>
    public class BattleOnlyQuickPlayMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _hotseatButton;
        [SerializeField] private UIButton _versusAIButton;
        [SerializeField] private UIButton _onlineButton;

        [Inject] private ISceneLoader _sceneLoader;

        private void Awake()
        {
            _hotseatButton.OnClicked += HandleHotseatClicked;
            _versusAIButton.OnClicked += HandleVersusAIClicked;
            _onlineButton.OnClicked += HandleOnlineClicked;
        }

        private void OnDestroy()
        {
            _hotseatButton.OnClicked -= HandleHotseatClicked;
            _versusAIButton.OnClicked -= HandleVersusAIClicked;
            _onlineButton.OnClicked -= HandleOnlineClicked;
        }

        private void HandleHotseatClicked() => OpenArmyCreator(NetworkLocation.Local);
        private void HandleVersusAIClicked() => OpenArmyCreator(NetworkLocation.AI);
        private void HandleOnlineClicked() => OpenArmyCreator(NetworkLocation.Online);

        private void OpenArmyCreator(NetworkLocation location)
        {
            _sceneLoader.Load(SceneType.ArmyCreator, SceneLoaderOptions.NoLoadingScreen, container => container.Bind<NetworkLocation>().FromInstance(location).AsSingle());
        }
    }
}
