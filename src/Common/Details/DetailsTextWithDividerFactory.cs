/*
 * Zenject placeholder factory whose Create produces an IDetailsTextWithDivider as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithDividerFactory : PlaceholderFactory<IDetailsTextWithDivider> { }
}
