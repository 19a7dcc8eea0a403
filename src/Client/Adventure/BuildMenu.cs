/*
 * Drives the build-site menu from the adventure facade. SetBuildSite rebuilds the buttons from the
 * site's blueprint, collecting the buildings of every BuildOnBuildSiteActionProvider on it. Show
 * can be called again while the menu is open to switch sites without creating a new Async. A build
 * sends a BuildOnBuildSiteCommand request through the client command processor.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Menu of a build site: a button for each building the site offers; a click picks one, and
    /// the build button (or a double click) sends it to be raised and closes the menu. The
    /// window's Async completes only when a close triggers the close action (the close button
    /// and a build do); a silent close such as HideAll's drops it.
    /// </summary>
    public class BuildMenu : MonoBehaviour, IBuildMenu
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UIButton _closeButton;
        [SerializeField] private UIButton _buildButton;
        [SerializeField] private BuildMenuButton _buildingButtonPrefab;

        [Inject] private ISoundManager _soundManager;
        [Inject] private DiContainer _diContainer;
        [Inject] private IClientAdventureFacade _facade;
        [Inject] private IClientCommandProcessor _commandProcessor;

        /// <summary>
        /// -1 while the menu is closed.
        /// </summary>
        private int _buildSiteId = -1;
        private readonly List<BuildMenuButton> _buildingButtons = new List<BuildMenuButton>();
        private BuildMenuButton _selected;

        public bool IsOpen { get; private set; }
        public Async CurrentWindowAsync { get; private set; }

        private void Awake()
        {
            // The menu stays hidden until Show.
            _container.gameObject.SetActive(false);
            _closeButton.OnClicked += () => Close(true);
            // Builds the current selection; with nothing selected Build returns without acting.
            _buildButton.OnClicked += () => Build(_selected);
        }

        public Async Show(int buildSiteId, bool keepSelectionOnClose = false)
        {
            SetBuildSite(buildSiteId, keepSelectionOnClose);
            // Reopening while open keeps the same Async, so anyone already waiting still gets the
            // close.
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
            // Old buttons are destroyed and the selection cleared, so lists from two sites never
            // mix.
            foreach (BuildMenuButton button in _buildingButtons)
            {
                Destroy(button.gameObject);
            }
            _buildingButtons.Clear();
            _selected = null;
            var site = _facade.MapEntities.Get(buildSiteId);
            // A missing site, or a blueprint without action providers, leaves the menu empty.
            if (site == null || !_facade.MapEntities.GetBlueprint(site.BlueprintId).TryGetComponentBlueprint(out ActionProviderComponent providers))
            {
                return;
            }
            // A building can be raised by the site's owner, when it is the local team.
            foreach (int building in providers.ActionProviders.OfType<BuildOnBuildSiteActionProvider>().SelectMany(provider => provider.Buildings))
            {
                var button = _diContainer.InstantiatePrefabForComponent<BuildMenuButton>(_buildingButtonPrefab, _container.transform);
                button.gameObject.SetActive(true);
                button.SetAction(new BuildOnBuildSiteAction
                {
                    BuildingBlueprintId = building,
                    CanExecuteCheck = () => _facade.MapEntities.GetOwningTeamId(buildSiteId) == _facade.Teams.LocalTeamInControlId,
                });
                button.OnClicked = Select;
                button.OnDoubleClicked = Build;
                _buildingButtons.Add(button);
            }
        }

        private void Select(BuildMenuButton button)
        {
            _selected?.SetDeSelected();
            _selected = button;
            button.SetSelected();
        }

        private void Build(BuildMenuButton button)
        {
            // A null button or a failed check does nothing, and the menu stays open.
            if (button == null || !button.BuildAction.CanExecute())
            {
                return;
            }
            _commandProcessor.SendRequest(new BuildOnBuildSiteCommand.Request(_buildSiteId, button.BuildAction.BuildingBlueprintId));
            // The menu closes right after sending, without waiting for a reply.
            Close(true);
        }

        public void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            // Closing an already closed menu returns early, so the window's Async is completed at
            // most once.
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

            // The property is cleared before completion, so a continuation reading
            // CurrentWindowAsync sees null rather than the finished Async.
            Async windowAsync = CurrentWindowAsync;
            CurrentWindowAsync = null;
            if (triggerCloseAction)
            {
                windowAsync.Complete();
            }
        }
    }
}
