/*
 * Zenject placeholder factory whose Create produces an IDetailsLabelWithImage as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsLabelWithImageFactory : PlaceholderFactory<IDetailsLabelWithImage> { }
}
