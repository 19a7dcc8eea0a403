/*
 * Exposes a commander's map position, converted to world space, and its current view radius as an
 * atmosphere actor. Both values are read from the commander state each time they are asked for.
 */
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;

namespace SongsOfConquest.Client.AtmosphereNS
{
    public class AtmosphereActorContainer : IAtmosphereActor
    {
        private readonly ICommanderState _state;
        private readonly ICartographyConverter _converter;

        public AtmosphereActorContainer(ICommanderState state, ICartographyConverter converter)
        {
            _state = state;
            _converter = converter;
        }

        public float3 position => _converter.PointToWorld(_state.Position.ToInt2());
        public float radius => _state.Stats.ViewRadius.GetValue();
    }
}
