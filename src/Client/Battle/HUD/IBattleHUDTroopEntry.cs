/*
 * Declares a battle HUD entry that exposes only the id of its troop.
 */
namespace SongsOfConquest.Client.Battle.HUD
{
    public interface IBattleHUDTroopEntry
    {
        int TroopId { get; }
    }
}
