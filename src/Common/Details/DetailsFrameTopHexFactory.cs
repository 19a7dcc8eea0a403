/*
 * Zenject placeholder factory whose Create produces an IDetailsFrameTopHex as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsFrameTopHexFactory : PlaceholderFactory<IDetailsFrameTopHex> { }
}
