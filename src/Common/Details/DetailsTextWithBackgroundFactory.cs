/*
 * Zenject placeholder factory whose Create produces an IDetailsTextWithBackground as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithBackgroundFactory : PlaceholderFactory<IDetailsTextWithBackground> { }
}
