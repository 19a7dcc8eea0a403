namespace SongsOfConquest.Client.Battle
{
    // The kind of ability a troop activates in battle.
    public enum TroopAbilityType
    {
        None
    }
}
