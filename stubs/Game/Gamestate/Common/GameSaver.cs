// Stand-in for saving the adventure: saves are snapshots of the in-memory state kept by name in memory.
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryGameSaver : IGameSaver
    {
        private readonly IClientAdventureFacade _facade;

        public InMemoryGameSaver(IClientAdventureFacade facade)
        {
            _facade = facade;
        }

        public event Action OnGameSaved;

        public List<(LoadGameDefinition definition, SerializedAdventureState state)> Saves { get; } = new List<(LoadGameDefinition, SerializedAdventureState)>();

        public Async QuickSave(AdventureGameMode gameMode)
        {
            return Save(new LoadGameDefinition { Name = "QuickSave", GameMode = gameMode, IsQuickSave = true });
        }

        public Async SaveAs(AdventureGameMode gameMode, string name)
        {
            return Save(new LoadGameDefinition { Name = name, GameMode = gameMode });
        }

        private Async Save(LoadGameDefinition definition)
        {
            Saves.RemoveAll(s => s.definition.GameMode == definition.GameMode && s.definition.Name == definition.Name);
            Saves.Add((definition, _facade.Serialize()));
            OnGameSaved?.Invoke();
            return Async.MakePrecompleted();
        }
    }
}
