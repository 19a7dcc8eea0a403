// Stand-in for the game's atmosphere system: keeps the map's current atmosphere condition, its time of day turning from day to dusk to night round by round, and applies it unless an override holds.
using System;
using SongsOfConquest.Client.AtmosphereNS;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace Fennelia.AtmosphereNS
{
    public class MapAtmosphere : IInitializable, IDisposable
    {
        // The time of day of each round in turn: day, dusk, night.
        private static readonly float[] TimesOfDay = { 1f, 0.5f, 0f };

        private readonly IClientAdventureFacade _facade;
        private readonly IAtmosphereAdapter _adapter;

        public MapAtmosphere(IClientAdventureFacade facade, [InjectOptional] IAtmosphereAdapter adapter)
        {
            _facade = facade;
            _adapter = adapter;
        }

        public void Initialize()
        {
            _facade.Commands.OnNewRound += HandleNewRound;
            Apply(_facade.Teams.CurrentRound);
        }

        public void Dispose()
        {
            _facade.Commands.OnNewRound -= HandleNewRound;
        }

        private void HandleNewRound(OnNewRoundPayload payload)
        {
            Apply(payload.RoundNumber);
        }

        // The map's default weather at the round's time of day.
        private void Apply(int round)
        {
            var metadata = _facade.Level.GetMap().Metadata;
            AtmosphereCondition condition = metadata.DefaultAtmosphereCondition;
            condition.time = TimesOfDay[Math.Max(0, round) % TimesOfDay.Length];
            if (_adapter != null && _adapter.IsOverridden)
            {
                return;
            }
            metadata.AtmosphereCondition = condition;
            Atmosphere.time = condition.time;
            Atmosphere.wind = condition.wind;
            Atmosphere.rain = condition.rain;
            Atmosphere.thunder = condition.thunder;
        }
    }
}
