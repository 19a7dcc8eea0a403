// Stand-in for loading saved adventures: reads the snapshots the in-memory saver keeps and puts them back into the adventure state.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Gamestate.Global
{
    public class InMemoryGameLoader : IGameLoader
    {
        private readonly InMemoryGameSaver _saver;
        private readonly ILavaNetManager _lavaNetManager;

        // The running game's adventure state, read when a save or load happens.
        private IClientAdventureFacade _facade => _lavaNetManager.currentGame?.client?.Context?.GetInstance<IClientAdventureFacade>();

        public InMemoryGameLoader(InMemoryGameSaver saver, ILavaNetManager lavaNetManager)
        {
            _saver = saver;
            _lavaNetManager = lavaNetManager;
        }

        private (LoadGameDefinition definition, SerializedAdventureState state)? Find(LoadGameDefinition loadDef)
        {
            foreach (var save in _saver.Saves)
            {
                if (save.definition.GameMode == loadDef.GameMode && save.definition.Name == loadDef.Name)
                {
                    return save;
                }
            }
            return null;
        }

        public UniTask Load(LoadGameDefinition loadDef, GameLoadConversionType conversionType = GameLoadConversionType.None, CancellationToken cancellationToken = default)
        {
            var save = Find(loadDef);
            if (save.HasValue)
            {
                _facade.Deserialize(save.Value.state);
            }
            return UniTask.CompletedTask;
        }

        public UniTask QuickLoad(AdventureGameMode gameMode, CancellationToken cancellationToken = default)
        {
            var quickSave = _saver.Saves.LastOrDefault(s => s.definition.IsQuickSave && s.definition.GameMode == gameMode);
            if (quickSave.definition != null)
            {
                _facade.Deserialize(quickSave.state);
            }
            return UniTask.CompletedTask;
        }

        public UniTask<bool> Delete(LoadGameDefinition loadDef, CancellationToken cancellationToken = default)
        {
            int removed = _saver.Saves.RemoveAll(s => s.definition.GameMode == loadDef.GameMode && s.definition.Name == loadDef.Name);
            return UniTask.FromResult(removed > 0);
        }

        public UniTask ListAll(AdventureGameMode gameMode, List<LoadGameDefinition> results, CancellationToken cancellationToken = default)
        {
            results.AddRange(_saver.Saves.Where(s => s.definition.GameMode == gameMode).Select(s => s.definition));
            return UniTask.CompletedTask;
        }

        public UniTask ListCustomSaves(AdventureGameMode gameMode, List<LoadGameDefinition> results, CancellationToken cancellationToken = default)
        {
            results.AddRange(_saver.Saves.Where(s => s.definition.GameMode == gameMode && !s.definition.IsQuickSave).Select(s => s.definition));
            return UniTask.CompletedTask;
        }

        public UniTask<(SaveGameMetadata metadata, AdventureState adventureState)> LoadSaveData(LoadGameDefinition loadDef, CancellationToken cancellationToken = default)
        {
            var save = Find(loadDef);
            return UniTask.FromResult<(SaveGameMetadata, AdventureState)>(save.HasValue ? (new SaveGameMetadata(), save.Value.state.State) : (null, null));
        }

        public UniTask<bool> QuickSaveExists(AdventureGameMode gameMode, CancellationToken cancellationToken = default)
        {
            return UniTask.FromResult(_saver.Saves.Any(s => s.definition.IsQuickSave && s.definition.GameMode == gameMode));
        }

        public UniTask<bool> SaveExists(AdventureGameMode gameMode, string name, CancellationToken cancellationToken = default)
        {
            return UniTask.FromResult(_saver.Saves.Any(s => s.definition.GameMode == gameMode && s.definition.Name == name));
        }

        public UniTask<SaveIsValidResult> SaveIsValid(LoadGameDefinition loadDef, CancellationToken cancellationToken = default)
        {
            return UniTask.FromResult(Find(loadDef).HasValue ? SaveIsValidResult.Valid : SaveIsValidResult.Invalid);
        }
    }
}
