/*
 * Zenject placeholder factory whose Create produces an IDetailsSingleTextWithBackground as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsSingleTextWithBackgroundFactory : PlaceholderFactory<IDetailsSingleTextWithBackground> { }
}
