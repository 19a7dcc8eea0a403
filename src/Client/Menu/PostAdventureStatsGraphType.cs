/*
 * Names the post-adventure stat graphs.
 */
namespace SongsOfConquest.Client.Menu
{
    public enum PostAdventureStatsGraphType
    {
        ArmyValue,

        GoldIncome,
        StoneIncome,
        WoodIncome,
        GlimmerweaveIncome,
        AncientAmberIncome,
        CelestialOreIncome,

        /// <summary>
        /// The collected members repeat the income resources in the same order, so each sits six
        /// above its income pair. For example, GoldIncome is 1 and CollectedGold is 7.
        /// </summary>
        CollectedGold,
        CollectedStone,
        CollectedWood,
        CollectedGlimmerweave,
        CollectedAncientAmber,
        CollectedCelestialOre
    }
}
