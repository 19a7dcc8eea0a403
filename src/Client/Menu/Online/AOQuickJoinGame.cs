/*
 * Quick-joins an online game of a given mode: one matchmaking request returns a game that this
 * client either hosts or joins, and control passes to AOHostOnlineGame or AOJoinGame. On failure
 * it shows the error as progress text and in a message box whose confirmation calls Stop. The
 * _isRunning flag, set in Start and cleared in Stop, makes a response that arrives after Stop do
 * nothing.
 */
using System;
using Fennelia.Networking;
using Fennelia.SocialPlatforms;
using SongsOfConquest.Addons;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Menu.Online
{
    public class AOQuickJoinGame : IAsyncOperation
    {
        private readonly ILavaNetManager _lavaNet;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ISocialManager _socialManager;
        private readonly GameMode _gameMode;
        private readonly IAddonManager _addonManager;
        private IGame _game;
        /// <summary>
        /// True from Start until Stop; checked before a matchmaking response is acted on.
        /// </summary>
        private bool _isRunning;

        public Action<OnProgressPayload> OnProgress { get; set; }

        public AOQuickJoinGame(
            ILavaNetManager lavaNet,
            IMenuSystem menuSystem,
            ILocalizationHandler localizationHandler,
            ISocialManager socialManager,
            GameMode gameMode,
            IAddonManager addonManager)
        {
            _lavaNet = lavaNet;
            _menuSystem = menuSystem;
            _localizationHandler = localizationHandler;
            _socialManager = socialManager;
            _gameMode = gameMode;
            _addonManager = addonManager;
        }

        public void Start()
        {
            _isRunning = true;
            OnProgress?.SafeInvoke(
                new OnProgressPayload
                {
                    ProgressPercent = 0.0f,
                    LoadingText = _localizationHandler.GetText("Networking/JoinOrCreateRandomGame", _localizationHandler.GetLocalizedGameModeName(_gameMode))
                });

            // The game mode is sent as its int value.
            _lavaNet.JoinOnlineRandomOrCreateGame((int)_gameMode)
                    .Wait(HandleResponse);
        }

        private void HandleResponse(AsyncNetworkResponse<IGame> response)
        {
            // Stop may already have run, so a late response must not host, join or show a message.
            if (!_isRunning)
            {
                return;
            }

            if (response.success)
            {
                // Success reports half progress without changing the text.
                OnProgress?.SafeInvoke(
                    new OnProgressPayload
                    {
                        ProgressPercent = 0.5f
                    });

                _game = response.value;
                var nickname = _socialManager.GetNickname();
                if (_game.isHosting)
                {
                    // A new game is hosted with this mode; the nickname read above is used only on
                    // the join path.
                    AOHostOnlineGame.HostGame(_menuSystem, _game, new HostOnlineGameSettings {Type = HostOnlineGameType.New, GameMode = _gameMode});
                    return;
                }

                AOJoinGame.JoinGame(_menuSystem, _game, _gameMode, nickname,_addonManager.AllAsInt);
                return;
            }

            var progressMsg = _localizationHandler.GetText("Networking/JoinOrCreateRandomGameFailure", _localizationHandler.GetLocalizedGameModeName(_gameMode), response.error.GetLocalizedNetworkError(_localizationHandler));
            OnProgress?.SafeInvoke(
                new OnProgressPayload
                {
                    ProgressPercent = 0.9f,
                    LoadingText = progressMsg
                });

            // Confirming the message runs Stop, which leaves for the online game list.
            _menuSystem.ShowMessage(string.Empty,
                                    progressMsg,
                                    _localizationHandler.GetText("Common/Confirm"))
                       .Wait(confirmResponse => { Stop(); });
        }

        public void Stop()
        {
            _isRunning = false;
            // _game is null if matchmaking failed or has not answered; the game mode is bound
            // again so the game list scene receives it.
            _menuSystem.AbandonGame(_game,
                                    SceneType.OnlineGameList,
                                    container => { container.BindInstance(_gameMode).AsSingle(); });
        }
    }
}
