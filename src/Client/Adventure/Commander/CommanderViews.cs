using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // One figure per commander of the game, standing at its tile and walking its moves.
    public class CommanderViews : ICommanderViewManager, IInitializable, IDisposable
    {
        private readonly Dictionary<int, CommanderViewMonoContainer> _views = new Dictionary<int, CommanderViewMonoContainer>();
        private readonly IClientAdventureFacade _facade;
        private readonly ICartographyConverter _converter;
        private CommanderViewMonoContainer _moving;

        public CommanderViews(IClientAdventureFacade facade, ICartographyConverter converter)
        {
            _facade = facade;
            _converter = converter;
        }

        public int MovingCommanderId => _moving != null && _moving.IsWalking && HasView(_moving.TargetId) ? _moving.TargetId : -1;

        public void Initialize()
        {
            foreach (ICommanderState commander in _facade.Commanders.All)
            {
                HandleCommanderAdded(commander);
            }
            _facade.Commands.OnCommanderAdded += HandleCommanderAdded;
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
            _facade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
        }

        public void Dispose()
        {
            _facade.Commands.OnCommanderAdded -= HandleCommanderAdded;
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
            _facade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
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
            figure.Setup(commander, _converter);
            _views[commander.Id] = figure;
        }

        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            if (_views.TryGetValue(payload.CommanderId, out CommanderViewMonoContainer figure))
            {
                _moving = figure;
                figure.Walk(payload.path);
            }
        }

        private void HandleCommanderRemoved(OnCommanderRemovedPayload payload)
        {
            if (_views.TryGetValue(payload.CommanderId, out CommanderViewMonoContainer figure))
            {
                _views.Remove(payload.CommanderId);
                Object.Destroy(figure.gameObject);
            }
        }
    }
}
