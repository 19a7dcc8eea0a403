/*
 * Declares read-only flags for which aspects of replacement art are preserved, from material to
 * color tint.
 */
namespace SongsOfConquest.Client.MapEntities
{
    public interface IReplacementArtPreserver
    {
        bool preserveMaterial { get; }
        bool preserveAnimations { get; }
        bool preserveEmissions { get; }
        bool preserveTeamColors { get; }
        bool preserveColorTint { get; }
    }
}
