/*
 * Keeps one figure per commander id in a dictionary, filled in Initialize from the living
 * commanders and then kept in step with the facade's command events. An added commander gets a new
 * GameObject carrying its figure, team colour and banner. A move tells that figure to walk and
 * remembers it as the moving one. A removal, or a state change to not alive, destroys the figure
 * and drops it from the dictionary. Initialize and Dispose add and remove the same four handlers,
 * so they must be called as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // One figure per living commander of the game, standing at its tile and walking its moves; a fallen commander's figure is gone.
    public class CommanderViews : ICommanderViewManager, IInitializable, IDisposable
    {
        private readonly Dictionary<int, CommanderViewMonoContainer> _views = new Dictionary<int, CommanderViewMonoContainer>();
        private readonly IClientAdventureFacade _facade;
        private readonly ICartographyConverter _converter;
        private readonly DiContainer _container;
        /// <summary>
        /// The last figure told to walk. It is kept after its walk ends, so readers must check
        /// IsWalking.
        /// </summary>
        private CommanderViewMonoContainer _moving;

        public CommanderViews(IClientAdventureFacade facade, ICartographyConverter converter, DiContainer container)
        {
            _facade = facade;
            _converter = converter;
            _container = container;
        }

        /// <summary>
        /// Gives -1 when no figure has walked, when the last walker has finished, or when its view
        /// was removed. For example, it gives 7 while commander 7's figure walks and -1 once that
        /// figure is destroyed.
        /// </summary>
        public int MovingCommanderId => _moving != null && _moving.IsWalking && HasView(_moving.TargetId) ? _moving.TargetId : -1;

        public void Initialize()
        {
            // Only living commanders get a figure at start. Dead ones never enter the dictionary.
            foreach (ICommanderState commander in _facade.Commanders.All.Where(commander => commander.IsAlive))
            {
                HandleCommanderAdded(commander);
            }
            _facade.Commands.OnCommanderAdded += HandleCommanderAdded;
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
            _facade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
            _facade.Commands.OnCommanderInternalStateChanged += HandleCommanderStateChanged;
        }

        public void Dispose()
        {
            _facade.Commands.OnCommanderAdded -= HandleCommanderAdded;
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
            _facade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
            _facade.Commands.OnCommanderInternalStateChanged -= HandleCommanderStateChanged;
        }

        public bool HasView(int commanderId)
        {
            return _views.ContainsKey(commanderId);
        }

        public ICommanderViewLookup GetViewLookup(int commanderId)
        {
            return _views.TryGetValue(commanderId, out CommanderViewMonoContainer view) ? view : null;
        }

        private void HandleCommanderAdded(ICommanderState commander)
        {
            var figure = new GameObject("Commander " + commander.Id).AddComponent<CommanderViewMonoContainer>();
            // Setup places the figure at the commander's tile before the other components are
            // attached.
            figure.Setup(commander, _converter);
            // Its banner, in its team's colour, shows the size of its army.
            figure.gameObject.AddComponent<SongsOfConquest.Client.MapEntities.TeamColorController>().Color = SongsOfConquest.Client.MapEntities.TeamColorController.ColorOf(_facade.Teams.Get(commander.TeamId));
            // Zenject creates the banner component on the figure's object, injecting its
            // dependencies and passing the commander as an extra argument.
            _container.InstantiateComponent<SongsOfConquest.Client.MapEntities.WielderBannerController>(figure.gameObject, new object[] { commander });
            // The indexer means a second add for the same id replaces the stored figure.
            _views[commander.Id] = figure;
        }

        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            // Moves of commanders that have no figure are ignored.
            if (_views.TryGetValue(payload.CommanderId, out CommanderViewMonoContainer figure))
            {
                _moving = figure;
                figure.Walk(payload.path);
            }
        }

        private void HandleCommanderRemoved(OnCommanderRemovedPayload payload)
        {
            RemoveView(payload.CommanderId);
        }

        private void HandleCommanderStateChanged(ICommanderState commander)
        {
            // Changes to living commanders leave the figure as it is.
            if (!commander.IsAlive)
            {
                RemoveView(commander.Id);
            }
        }

        private void RemoveView(int commanderId)
        {
            if (_views.TryGetValue(commanderId, out CommanderViewMonoContainer figure))
            {
                // The entry is removed first, so HasView is false at once, while Unity destroys
                // the object at the end of the frame.
                _views.Remove(commanderId);
                Object.Destroy(figure.gameObject);
            }
        }
    }
}
