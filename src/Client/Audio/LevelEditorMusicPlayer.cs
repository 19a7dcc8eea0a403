/*
 * Variant of the music player for the level editor that sets one sound state to either an
 * adventure-style track or the editor track, following a client setting. It forces the state once
 * when scene loading finishes. After that, it reapplies the state on a settings-changed event only
 * when the setting's value differs from the last one applied.
 */
namespace SongsOfConquest.Client.Audio
{
    using SongsOfConquest.Client.Settings;
    using Zenject;
    using SongsOfConquest.Client.Menu.Loading;
    using SongsOfConquest.Client.Gamestate;
    using Fennelia.Sound;

    public class LevelEditorMusicPlayer : MusicPlayer
    {
        private IClientSettings _clientSettings;
        /// <summary>
        /// Last value written to the sound state, so that unrelated settings changes do not post
        /// the same state again.
        /// </summary>
        private bool _useAdventureMusic;

        public LevelEditorMusicPlayer(
            ISoundManager soundManager,
            IMusicManager musicManager,
            Settings settings,
            ISceneLoader sceneLoader,
            IClientSettings clientSettings,
            IClientAdventureFacade adventureFacade = null,
            SongsOfConquest.Client.Battle.IClientBattleFacade battleFacade = null)
            : base(soundManager, musicManager, settings, sceneLoader, adventureFacade, battleFacade)
        {
            _clientSettings = clientSettings;
        }

        public override void Initialize()
        {
            base.Initialize();

            _clientSettings.OnSettingsChanged += HandleSettingsChanged;
        }

        public override void Dispose()
        {
            base.Dispose();

            _clientSettings.OnSettingsChanged -= HandleSettingsChanged;
        }

        private void HandleSettingsChanged()
        {
            RefreshMusicState(false);
        }

        protected override void HandleLoadingFinished()
        {
            base.HandleLoadingFinished();

            RefreshMusicState(true);
        }

        /// <summary>
        /// forced skips the cache check. After scene load this matters because the cached false
        /// could match the setting and the state would never be set.
        /// </summary>
        private void RefreshMusicState(bool forced)
        {
            if (forced || _useAdventureMusic != _clientSettings.UseAdventureMusicInLevelEditor)
            {
                _useAdventureMusic = _clientSettings.UseAdventureMusicInLevelEditor;
                SoundManager.SetState("Music_LevelEditor", _useAdventureMusic ? "DefaultAdventure" : "LevelEditor");
            }
        }
    }
}
