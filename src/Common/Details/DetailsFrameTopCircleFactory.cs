/*
 * Zenject placeholder factory whose Create produces an IDetailsFrameTopCircle as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsFrameTopCircleFactory : PlaceholderFactory<IDetailsFrameTopCircle> { }
}
