/*
 * Zenject placeholder factory whose Create produces an IDetailsHeaderDivider as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsHeaderDividerFactory : PlaceholderFactory<IDetailsHeaderDivider> { }
}
