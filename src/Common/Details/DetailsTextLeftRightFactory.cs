/*
 * Zenject placeholder factory whose Create produces an IDetailsTextLeftRight as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextLeftRightFactory : PlaceholderFactory<IDetailsTextLeftRight> { }
}
