/*
 * Zenject placeholder factory whose Create produces an IDetailsSpellHeader as bound.
 */
#region

using Zenject;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsSpellHeaderFactory : PlaceholderFactory<IDetailsSpellHeader> { }
}
