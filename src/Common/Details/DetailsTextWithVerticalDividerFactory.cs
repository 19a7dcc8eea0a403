/*
 * Zenject placeholder factory whose Create produces an IDetailsTextWithVerticalDivider as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithVerticalDividerFactory : PlaceholderFactory<IDetailsTextWithVerticalDivider> { }
}
