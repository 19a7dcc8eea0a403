/*
 * Picks the music type and faction for the current scene and starts one music event once scene
 * loading completes. The optional adventure and battle facades decide the values: adventure takes
 * precedence, then battle, otherwise defaults are used. During adventure play, the faction is also
 * updated on each new turn. The event controller is static, so a track started in one scene keeps
 * playing into the next as long as the configured event key stays the same.
 */
namespace SongsOfConquest.Client.Audio
{
    using System;
    using Gamestate.Facade;
    using JetBrains.Annotations;
    using Fennelia.Sound;
    using SongsOfConquest.Client.Battle;
    using SongsOfConquest.Client.Gamestate;
    using SongsOfConquest.Client.Menu.Loading;
    using SongsOfConquest.Common.Gamestate.Facade;
    using UnityEngine;
    using Zenject;
    using Utilities;

    public class MusicPlayer : IInitializable, IDisposable
    {
        /// <summary>
        /// Per-scene values; when a flag is off, the matching music manager call is skipped
        /// entirely.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public string MusicEventKey = "Common_StartMenuMusic";
            public bool AllowSettingMusicType = true;
            public bool AllowSettingFactionType = true;
        }

        /// <summary>
        /// Shared by every instance, so a scene change does not restart music whose event key has
        /// not changed.
        /// </summary>
        private static IEventController _controller;

        private readonly ISoundManager _soundManager;
        private readonly IMusicManager _musicManager;

        private readonly Settings _settings;
        private readonly ISceneLoader _sceneLoader;
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly IClientBattleFacade _battleFacade;
        
        protected ISoundManager SoundManager => _soundManager;

        public MusicPlayer(
            ISoundManager soundManager,
            IMusicManager musicManager,
            Settings settings,
            ISceneLoader sceneLoader,
            [InjectOptional] IClientAdventureFacade adventureFacade = null,
            [InjectOptional] IClientBattleFacade battleFacade = null)
        {
            _soundManager = soundManager;
            _musicManager = musicManager;
            _settings = settings;
            _sceneLoader = sceneLoader;
            _adventureFacade = adventureFacade;
            _battleFacade = battleFacade;
        }

        public virtual void Initialize()
        {
            _sceneLoader.OnSceneLoadCompleted += HandleLoadingFinished;

            if (_adventureFacade != null)
            {
                _adventureFacade.Commands.OnNewTurn += HandleNewAdventureTurn;
            }
        }

        public virtual void Dispose()
        {
            if (_adventureFacade != null)
            {
                _adventureFacade.Commands.OnNewTurn -= HandleNewAdventureTurn;
            }
        }

        protected virtual void HandleLoadingFinished()
        {
            // The handler removes itself, so setup runs only on the first completed scene load;
            // Dispose therefore only has to remove the turn handler.
            _sceneLoader.OnSceneLoadCompleted -= HandleLoadingFinished;

            SetMusicType();
            StartMusic();
        }

        /// <summary>
        /// Sets the faction from each living team that is neither remote nor AI; when several teams
        /// qualify, the last one in the list wins.
        /// </summary>
        private void HandleNewAdventureTurn(OnNewTurnPayload payload)
        {
            foreach (var teamState in payload.NewTurn.Teams)
            {
                if (teamState.IsAlive &&
                    !_adventureFacade.Teams.GetIsRemoteOrAI(teamState.TeamId))
                {
                    var factionType = (FactionTypes)_adventureFacade.Teams.Get(teamState.TeamId).FactionIndex;
                    _musicManager.SetFaction(factionType);
                }
            }
        }

        private void SetMusicType()
        {
            // Adventure scenes throw if the level, map or map metadata is missing, rather than
            // falling back to the default type.
            MusicType GetCurrentMusicType()
            {
                if (_adventureFacade != null)
                {
                    if (_adventureFacade.Level == null)
                    {
                        throw new Exception("Music Player could not find an adventure level facade");
                    }

                    var map = _adventureFacade.Level.GetMap();
                    if (map == null)
                    {
                        throw new Exception("Music Player could not find a map");
                    }

                    if (map.Metadata == null)
                    {
                        throw new Exception("Music Player could not find a map metadata");
                    }

                    return map.Metadata.TypeOfMusic;
                }

                if (_battleFacade != null)
                {
                    return _battleFacade.GetMusic();
                }

                return MusicType.Default;
            }

            // Adventure uses the local team in control, or None when there is none; battle uses
            // the attacking team.
            FactionTypes GetCurrentFactionType()
            {
                if (_adventureFacade != null)
                {
                    return _adventureFacade.Teams.LocalTeamInControl == null
                        ? FactionTypes.None
                        : (FactionTypes)_adventureFacade.Teams.LocalTeamInControl.FactionIndex;
                }

                if (_battleFacade != null)
                {
                    return (FactionTypes)_battleFacade.Teams.AttackingTeam.FactionIndex;
                }

                return FactionTypes.None;
            }

            if (_settings.AllowSettingMusicType)
            {
                // True whenever a battle facade is bound, even if an adventure facade is also
                // present and decides the type.
                bool isBattleFacade = _battleFacade != null;

                _musicManager.SetType(GetCurrentMusicType(), MusicImportance.Default, isBattleFacade);
            }

            if (_settings.AllowSettingFactionType)
            {
                _musicManager.SetFaction(GetCurrentFactionType());
            }
        }

        private void StartMusic()
        {
            //Make sure there is only one music event controller instance and clear up old instances
            if (_controller != null && _controller.IsActive && _controller.Key != _settings.MusicEventKey)
            {
                _controller.Stop();
                _controller = null;
            }

            // An active controller with the same key is kept, so the music continues without
            // restarting; a missing or inactive one is replaced by a new post.
            if (_controller != null && _controller.IsActive)
            {
                return;
            }

            _controller = _soundManager.PostEvent(_settings.MusicEventKey);
        }
    }
}
