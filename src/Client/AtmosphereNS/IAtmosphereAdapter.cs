/*
 * Declares an override of the AtmosphereCondition that can be set and reset, with IsOverridden
 * reporting whether one is set.
 */
using Fennelia.AtmosphereNS;

namespace SongsOfConquest.Client.AtmosphereNS
{
    public interface IAtmosphereAdapter
    {
        bool IsOverridden { get; }

        void SetOverrideCondition(AtmosphereCondition overrideCondition);
        void ResetOverrideCondition();
    }
}
