using System;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// A full-screen click catcher shown behind open menus, so clicks do not reach the scene
    /// underneath; a click on it raises OnBlockerClicked.
    /// </summary>
    public class PauseMenuUIBlocker : IPauseMenuUIBlocker, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UIButton Blocker;
        }

        private readonly Settings _settings;

        public PauseMenuUIBlocker(Settings settings)
        {
            _settings = settings;
        }

        public Action OnBlockerClicked { get; set; }

        public void Initialize()
        {
            _settings.Blocker.OnClicked += HandleBlockerClicked;
        }

        public void Dispose()
        {
            _settings.Blocker.OnClicked -= HandleBlockerClicked;
        }

        public void ShowBlocker()
        {
            _settings.Blocker.Active = true;
        }

        public void HideBlocker()
        {
            _settings.Blocker.Active = false;
        }

        private void HandleBlockerClicked()
        {
            OnBlockerClicked.SafeInvoke();
        }
    }
}
