/*
 * Saves Atmosphere's time, wind, rain and thunder when an override first starts, then applies each
 * override to Atmosphere and, if a facade was injected, to the current map's metadata. Resetting
 * applies the saved condition the same way, so any chain of overrides returns to the condition
 * before the first.
 */
using Fennelia.AtmosphereNS;

namespace SongsOfConquest.Client.AtmosphereNS
{
    /// <summary>
    /// Puts an override condition on the atmosphere, and gives back the condition it replaced
    /// when the override is reset.
    /// </summary>
    public class AtmosphereAdapter : IAtmosphereAdapter
    {
        // The map whose current condition the override becomes.
        [Zenject.InjectOptional] private SongsOfConquest.Client.Gamestate.IClientAdventureFacade _facade;

        private AtmosphereCondition _regularCondition;

        public bool IsOverridden { get; private set; }

        public void SetOverrideCondition(AtmosphereCondition overrideCondition)
        {
            // Only the first override of a run takes the snapshot; otherwise a second override
            // would save the first one as the regular condition.
            if (!IsOverridden)
            {
                _regularCondition = new AtmosphereCondition { time = Atmosphere.time, wind = Atmosphere.wind, rain = Atmosphere.rain, thunder = Atmosphere.thunder };
                IsOverridden = true;
            }
            Apply(overrideCondition);
        }

        public void ResetOverrideCondition()
        {
            // Without an active override there is no snapshot to restore, so reset does nothing.
            if (!IsOverridden)
            {
                return;
            }
            IsOverridden = false;
            Apply(_regularCondition);
        }

        private void Apply(AtmosphereCondition condition)
        {
            if (_facade != null)
            {
                _facade.Level.GetMap().Metadata.AtmosphereCondition = condition;
            }
            Atmosphere.time = condition.time;
            Atmosphere.wind = condition.wind;
            Atmosphere.rain = condition.rain;
            Atmosphere.thunder = condition.thunder;
        }
    }
}
