/*
 * Zenject placeholder factory whose Create produces an IDetailsHeaderWithBackground as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsHeaderWithBackgroundFactory : PlaceholderFactory<IDetailsHeaderWithBackground> { }
}
