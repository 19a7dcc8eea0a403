/*
 * Repairs an adventure state using the SaveGameMetadata of the save it came from. Repair returns
 * nothing, so no result is handed back to the caller.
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

    public interface IAdventureStateRepairer
    {
        void Repair(IAdventureState adventureState, SaveGameMetadata metadata);
    }

}
