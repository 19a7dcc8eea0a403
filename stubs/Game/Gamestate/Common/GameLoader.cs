// Stand-in for loading saved adventures: reads the snapshots the in-memory saver keeps and loads the adventure anew with the saved state.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Gamestate.Global
{
    public class InMemoryGameLoader : IGameLoader
    {
        private readonly InMemoryGameSaver _saver;
        private readonly ILavaNetManager _lavaNetManager;
        private readonly ISceneLoader _sceneLoader;

        public InMemoryGameLoader(InMemoryGameSaver saver, ILavaNetManager lavaNetManager, ISceneLoader sceneLoader)
        {
            _saver = saver;
            _lavaNetManager = lavaNetManager;
            _sceneLoader = sceneLoader;
        }

        // The running game goes on with the saved state through the load-adventure operation, which loads the adventure scene anew.
        private void LoadAdventure(SerializedAdventureState saved)
        {
            IGame game = _lavaNetManager.currentGame;
            NetworkLocation location = !game.isOnline ? NetworkLocation.Local : game.isHosting ? NetworkLocation.Host : NetworkLocation.OnlineClient;
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.Bind<IGame>().FromInstance(game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(location).AsSingle();
                container.Bind<IAdventureState>().FromInstance(saved.State).AsSingle();
                container.BindInterfacesAndSelfTo<AOLoadAdventureGame>().AsSingle();
            });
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
                LoadAdventure(save.Value.state);
            }
            return UniTask.CompletedTask;
        }

        public UniTask QuickLoad(AdventureGameMode gameMode, CancellationToken cancellationToken = default)
        {
            var quickSave = _saver.Saves.LastOrDefault(s => s.definition.IsQuickSave && s.definition.GameMode == gameMode);
            if (quickSave.definition != null)
            {
                LoadAdventure(quickSave.state);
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
