/*
 * Zenject placeholder factory whose Create produces an IDetailsEntry as the binding configures.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsEntryFactory : PlaceholderFactory<IDetailsEntry> { }
}
