namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// The effect a map entity's view plays when it appears, disappears or changes.
    /// </summary>
    public enum AdventureSpecialEffectType
    {
        None,
        NoEffect = None,
        IdempotensyAppear,
        IdempotensyDisappear,
        UpdateAddonAppear,
        UpdateAddonDisappear,
        EffectTower,
        EffectTowerRemove,
        AdventureWarmup,
        AdventureCooldown,
    }
}
