/*
 * Unity asset that binds either the default or the level editor music player into a scene
 * container, together with the serialized settings it should receive. The settings are bound only
 * for the chosen player type. Binding the player's interfaces lets Zenject call Initialize and
 * Dispose, and NonLazy creates the player during installation.
 */
namespace SongsOfConquest.Client.Audio
{
    using System;
    using UnityEngine;
    using Zenject;

    [CreateAssetMenu(fileName = "Music", menuName = "Commanders/Music Scene Installer")]
    public class MusicSceneInstaller : ScriptableObjectInstaller<MusicSceneInstaller>
    {
        [SerializeField] private MusicPlayerType _typeToInstall;
        [SerializeField] private MusicPlayer.Settings _settings;

        public override void InstallBindings()
        {
            switch (_typeToInstall)
            {
                case MusicPlayerType.Default:
                    Container.Bind<MusicPlayer.Settings>()
                        .FromInstance(_settings)
                        .AsSingle()
                        .WhenInjectedInto<MusicPlayer>();

                    Container.BindInterfacesAndSelfTo<MusicPlayer>()
                        .AsSingle()
                        .NonLazy();
                    break;
                case MusicPlayerType.LevelEditor:
                    Container.Bind<MusicPlayer.Settings>()
                        .FromInstance(_settings)
                        .AsSingle()
                        .WhenInjectedInto<LevelEditorMusicPlayer>();

                    Container.BindInterfacesAndSelfTo<LevelEditorMusicPlayer>()
                        .AsSingle()
                        .NonLazy();
                    break;
                default:
                    // Any value other than the two enum members stops installation.
                    throw new ArgumentOutOfRangeException(nameof(_typeToInstall));
            }
        }

        /// <summary>
        /// Unity stores the field as the member's integer value, so reordering members changes what
        /// existing assets select.
        /// </summary>
        public enum MusicPlayerType
        {
            Default,
            LevelEditor
        }
    }
}
