/*
 * Turns multiplayer invites into a scene-loader operation that abandons the current game and joins
 * the invited lobby. Invites come either from the social manager's invite event or from the launch
 * command line. Initialize subscribes to the invite and authentication events and tries the launch
 * arguments once; Dispose removes both handlers. The launch check runs again on each
 * authentication change until one payload parses, after which _didUseLaunchInvite stops it acting
 * again.
 */
using System;
using Fennelia.Networking;
using Fennelia.SocialPlatforms;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Game.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Common.Game;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Audio
{
    public class HotlinkManager : IHotlinkManager, IInitializable, IDisposable
    {
        private ISocialManager _socialManager;
        private ILavaNetManager _lavanetManager;
        private ISceneLoader _sceneLoader;

        /// <summary>
        /// Set once a launch payload is found, so later authentication changes do not join the same
        /// lobby again.
        /// </summary>
        private bool _didUseLaunchInvite;

        public HotlinkManager(ISocialManager socialManager, ILavaNetManager lavanetManager, ISceneLoader sceneLoader)
        {
            _socialManager = socialManager;
            _lavanetManager = lavanetManager;
            _sceneLoader = sceneLoader;
        }

        public void Initialize()
        {
            _socialManager.OnGameInviteAccepted += AcceptMultiplayerInvite;
            _socialManager.OnAuthenticationChanged += HandleAuthenticationChanged;

            // This check runs both here and on every authentication change; only the first one
            // that finds a payload acts.
            CheckAndLoadLaunchInvite();
        }

        public void Dispose()
        {
            _socialManager.OnGameInviteAccepted -= AcceptMultiplayerInvite;
            _socialManager.OnAuthenticationChanged -= HandleAuthenticationChanged;
        }

        private void CheckAndLoadLaunchInvite()
        {
            if (_didUseLaunchInvite) return;
            var payload = MultiplayerInvitePayload.ParseFromArgs(_socialManager.CommandLineArguments);
            if (payload != null)
            {
                _didUseLaunchInvite = true;
                AcceptMultiplayerInvite(payload);
            }
        }

        public void AcceptMultiplayerInvite(string connectString)
        {
            // The connect-string parser always returns an object, so a string without an lbId key
            // reaches the join with a null LobbyId instead of the error log.
            AcceptMultiplayerInvite(MultiplayerInvitePayload.ParseFromConnectString(connectString));
        }

        public void AcceptMultiplayerInvite(MultiplayerInvitePayload payload)
        {
            if (payload == null)
            {
                Debug.LogError("Failed to accept the multiplayer invite!");
                return;
            }

            // The lambda runs when the scene loader builds its container, so currentGame is read
            // at that moment, not when the invite is accepted.
            _sceneLoader.StartAsyncOperation((DiContainer container) =>
            {
                container.BindInterfacesAndSelfTo<AOAbandonAndStartOperation>().AsSingle();
                if (_lavanetManager.currentGame != null)
                {
                    container.Bind<IGame>().FromInstance(_lavanetManager.currentGame).AsSingle();
                }
                    
                // Only the lobby id goes into the join settings; the payload's region is not
                // passed on.
                var settings = new AOJoinGame.Settings()
                {
                    GameMode = GameMode.CrossPlatform,
                    UniqueLobbyId = payload.LobbyId
                };

                // The callback binds into a later container supplied by whoever resolves it;
                // WhenInjectedInto restricts these settings to AOJoinGame alone.
                container.Bind<Action<DiContainer>>().FromInstance((DiContainer newContainer) =>
                {
                    newContainer.BindInstance(settings).AsSingle().WhenInjectedInto<AOJoinGame>();
                    newContainer.BindInterfacesTo<AOJoinGame>().AsSingle();
                });
            });
        }

        private void HandleAuthenticationChanged()
        {
            CheckAndLoadLaunchInvite();
        }
    }
}
