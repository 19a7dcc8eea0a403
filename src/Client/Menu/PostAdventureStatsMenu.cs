using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    // The end-of-game statistics screen opened from the victory/defeat screen; it stays until closed.
    public class PostAdventureStatsMenu : IPostAdventureStatsMenu, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UITransform Container;
            public UIButton CloseButton;
        }

        private readonly Settings _settings;
        private Async _async;

        public PostAdventureStatsMenu(Settings settings)
        {
            _settings = settings;
        }

        public bool Active
        {
            get => _settings.Container.Active;
            set => _settings.Container.Active = value;
        }

        public bool ShowOnStart => false;

        public void Initialize()
        {
            _settings.CloseButton.OnClicked += HandleCloseClicked;
            Active = false;
        }

        public void Dispose()
        {
            _settings.CloseButton.OnClicked -= HandleCloseClicked;
        }

        public void OnOpened()
        {
        }

        public void OnClosed()
        {
        }

        public Async ShowMenu()
        {
            _async = _async != null && !_async.IsCompleted ? _async : new Async();
            Active = true;
            return _async;
        }

        private void HandleCloseClicked()
        {
            Active = false;
            _async?.Complete();
        }
    }
}
