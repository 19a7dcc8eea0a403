/*
 * Asynchronous save-game access for adventure games: loading a chosen save or the quick save,
 * deleting saves, listing them, and checking whether saves exist or are valid. Every method
 * returns a UniTask and takes an optional CancellationToken as its last parameter. The listing
 * methods work per AdventureGameMode and fill a list the caller supplies instead of returning a
 * new one.
 */
namespace SongsOfConquest.Common
{
	using Calviren.Core;
	using Zenject;
	using Cysharp.Threading.Tasks;
	using Client;
	using Client.Main;
	using Client.View.Conditionals;
	using Common.Config;
	using Common.Gamestate;
	using Common.Gamestate.Global;
	using Common.Systems;
	using System.Collections.Generic;

    public interface IGameLoader
    {
        /// <summary>
        /// conversionType defaults to None, which loads the save as it is; ToHotseat and ToOnline
        /// convert between online and hotseat games.
        /// </summary>
        UniTask Load(LoadGameDefinition loadDef, GameLoadConversionType conversionType = GameLoadConversionType.None, System.Threading.CancellationToken cancellationToken = default);
        UniTask QuickLoad(AdventureGameMode gameMode, System.Threading.CancellationToken cancellationToken = default);
        UniTask<bool> Delete(LoadGameDefinition loadDef, System.Threading.CancellationToken cancellationToken = default);
        UniTask ListAll(AdventureGameMode gameMode, List<LoadGameDefinition> results, System.Threading.CancellationToken cancellationToken = default);
        UniTask ListCustomSaves(AdventureGameMode gameMode, List<LoadGameDefinition> results, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the metadata and the adventure state together as a named tuple.
        /// </summary>
        UniTask<(SaveGameMetadata metadata, AdventureState adventureState)> LoadSaveData(LoadGameDefinition loadDef, System.Threading.CancellationToken cancellationToken = default);
        UniTask<bool> QuickSaveExists(AdventureGameMode gameMode, System.Threading.CancellationToken cancellationToken = default);
        UniTask<bool> SaveExists(AdventureGameMode gameMode, string name, System.Threading.CancellationToken cancellationToken = default);
        UniTask<SaveIsValidResult> SaveIsValid(LoadGameDefinition loadDef, System.Threading.CancellationToken cancellationToken = default);
    }

}
