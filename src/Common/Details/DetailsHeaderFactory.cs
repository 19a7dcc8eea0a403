/*
 * Zenject placeholder factory whose Create produces an IDetailsHeader as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsHeaderFactory : PlaceholderFactory<IDetailsHeader> { }
}
