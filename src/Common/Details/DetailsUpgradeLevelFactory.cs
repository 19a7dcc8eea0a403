/*
 * Zenject placeholder factory whose Create produces an IDetailsUpgradeLevel as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsUpgradeLevelFactory : PlaceholderFactory<IDetailsUpgradeLevel> { }
}
