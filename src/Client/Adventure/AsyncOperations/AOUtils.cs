/*
 * Turns the network manager's connection calls into Async results for the menus: leaving a lobby,
 * creating a local game, and joining or hosting an online lobby. Each start-up call reports
 * progress 0 with a localized text and then waits for the network response. It then registers the
 * local player on the resulting game by platform nickname and addon set, reports progress 1, and
 * completes with the success flag and, on failure, a localized error text. AskForConsent is static
 * and answers at once without contacting other players.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Client.Adventure.AsyncOperations
{
    // The game's connection steps, done through the network manager: leave, start a local game,
    // join or host an online lobby.
    public class AOUtils : IAOUtils
    {
        private readonly ILavaNetManager _lavaNet;
        private readonly ILocalizationHandler _localization;
        private readonly Fennelia.SocialPlatforms.ISocialManager _socialManager;
        private readonly IAddonManager _addonManager;

        public AOUtils(ILavaNetManager lavaNet, ILocalizationHandler localization, Fennelia.SocialPlatforms.ISocialManager socialManager, IAddonManager addonManager)
        {
            _lavaNet = lavaNet;
            _localization = localization;
            _socialManager = socialManager;
            _addonManager = addonManager;
        }

        // Asks the lobby's players whether the map or request may be used. Only this machine can
        // answer here: a local game, or a request that any one player may grant, is granted by
        // this player; one that needs every player of an online game is refused.
        public static UniTask<(bool Consented, int ConsentingPlayers)> AskForConsent(AskConsentLobbyPayload payload, IGame game,
            ILocalizationHandler localizationHandler, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked only on entry, because the result is ready immediately.
            cancellationToken.ThrowIfCancellationRequested();
            // An online game with a consent type other than Any gives (false, 0); a local game or
            // a null payload gives (true, 1).
            bool consented = game == null || !game.isOnline || payload == null || payload.Type == LobbyConsentType.Any;
            return UniTask.FromResult((consented, consented ? 1 : 0));
        }

        public Async AbandonGame(bool abortConnectAttempts = false)
        {
            Async result = new Async();
            // Runs after the lobby is left, or at once when not in a lobby. It disconnects only
            // when asked to and still connected, then completes.
            Action finish = () =>
            {
                if (abortConnectAttempts && _lavaNet.isConnected)
                {
                    _lavaNet.DisconnectOnline();
                }

                result.Complete();
            };

            if (_lavaNet.isInLobby)
            {
                // The leave response is ignored; finish runs whatever the outcome.
                _lavaNet.LeaveOnlineLobby().Wait(_ => finish());
            }
            else
            {
                finish();
            }

            return result;
        }

        public Async<LocalAdventureResult> LocalAdventure(NetworkLocation networkLocation, Action<OnProgressPayload> onProgress = null)
        {
            Async<LocalAdventureResult> result = new Async<LocalAdventureResult>();
            Report(onProgress, 0f, "Networking/Progress/CreatingLocalGame");
            _lavaNet.CreateLocalGame().Wait(response =>
            {
                // SetUpLocalPlayer does nothing when the game is null.
                SetUpLocalPlayer(response.value);
                Report(onProgress, 1f, "Networking/Progress/CreatingLocalGame");
                result.Complete(new LocalAdventureResult { Success = response.success, ErrorMessage = ErrorText(response) });
            });
            return result;
        }

        public Async<JoinGameResult> JoinGame(string uniqueLobbyId, Action<OnProgressPayload> onProgress = null)
        {
            Async<JoinGameResult> result = new Async<JoinGameResult>();
            Report(onProgress, 0f, "Networking/Progress/JoiningGame");
            _lavaNet.JoinOnlineLobby(uniqueLobbyId).Wait(response =>
            {
                // The join response carries no game, so on success the manager's current game is
                // set up; on failure none is.
                SetUpLocalPlayer(response.success ? _lavaNet.currentGame : null);
                Report(onProgress, 1f, "Networking/Progress/JoiningGame");
                result.Complete(new JoinGameResult { Success = response.success, ErrorMessage = ErrorText(response) });
            });
            return result;
        }

        public Async<HostGameResult> HostGame(HostOnlineGameSettings settings, Action<OnProgressPayload> onProgress = null)
        {
            Async<HostGameResult> result = new Async<HostGameResult>();
            Report(onProgress, 0f, "Networking/Progress/HostingGame");
            // The game mode is passed to the network manager as an int.
            _lavaNet.CreateOnlineGame((int)settings.GameMode).Wait(response =>
            {
                SetUpLocalPlayer(response.value);
                Report(onProgress, 1f, "Networking/Progress/HostingGame");
                result.Complete(new HostGameResult { Success = response.success, ErrorMessage = ErrorText(response), Game = response.value });
            });
            return result;
        }

        public Async<ConnectAuthenticationPayload> GetAuthenticationPayloadForPlatform()
        {
            // Returns an already-completed empty payload; no platform data is gathered here.
            return Async<ConnectAuthenticationPayload>.MakePrecompleted(new ConnectAuthenticationPayload());
        }

        // The local player joins the game under its platform name.
        private void SetUpLocalPlayer(IGame game)
        {
            game?.client.Players.Setup(_socialManager.GetNickname(), _addonManager.AllAsInt);
        }

        private string ErrorText(AsyncNetworkResponse response)
        {
            // Null on success, so callers can test the message for null.
            return response.success ? null : response.error.GetLocalizedNetworkError(_localization);
        }

        private void Report(Action<OnProgressPayload> onProgress, float progress, string textKey)
        {
            onProgress?.Invoke(new OnProgressPayload { ProgressPercent = progress, LoadingText = _localization.GetText(textKey) });
        }
    }
}
