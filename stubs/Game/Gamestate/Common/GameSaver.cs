// Stand-in for saving the adventure: saves are snapshots of the in-memory state kept by name in memory.
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryGameSaver : IGameSaver
    {
        private readonly ILavaNetManager _lavaNetManager;

        // The running game's adventure state, read when a save or load happens.
        private IClientAdventureFacade _facade => _lavaNetManager.currentGame?.client?.Context?.GetInstance<IClientAdventureFacade>();

        public InMemoryGameSaver(ILavaNetManager lavaNetManager)
        {
            _lavaNetManager = lavaNetManager;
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
