using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Menu of a build site. The window's Async completes only when a close triggers the close
    /// action (the close button does); a silent close such as HideAll's drops it.
    /// </summary>
    public class BuildMenu : MonoBehaviour, IBuildMenu
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UIButton _closeButton;

        [Inject] private ISoundManager _soundManager;

        private int _buildSiteId = -1;

        public bool IsOpen { get; private set; }
        public Async CurrentWindowAsync { get; private set; }

        private void Awake()
        {
            _container.gameObject.SetActive(false);
            _closeButton.OnClicked += () => Close(true);
        }

        public Async Show(int buildSiteId, bool keepSelectionOnClose = false)
        {
            SetBuildSite(buildSiteId, keepSelectionOnClose);
            if (!IsOpen)
            {
                IsOpen = true;
                _container.gameObject.SetActive(true);
                _soundManager.PostEvent("Adventure_BuildMenuOpen");
                CurrentWindowAsync = new Async();
            }

            return CurrentWindowAsync;
        }

        public void SetBuildSite(int buildSiteId, bool keepSelectionOnClose = false)
        {
            _buildSiteId = buildSiteId;
        }

        public void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;
            _buildSiteId = -1;
            _container.gameObject.SetActive(false);
            if (playCloseSound)
            {
                _soundManager.PostEvent("Adventure_BuildMenuClose");
            }

            Async windowAsync = CurrentWindowAsync;
            CurrentWindowAsync = null;
            if (triggerCloseAction)
            {
                windowAsync.Complete();
            }
        }
    }
}
