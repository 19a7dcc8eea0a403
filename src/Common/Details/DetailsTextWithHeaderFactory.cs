/*
 * Zenject placeholder factory whose Create produces an IDetailsTextWithHeader as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithHeaderFactory : PlaceholderFactory<IDetailsTextWithHeader> { }
}
