/*
 * Lists emission kinds with explicit values, and declares a manifest that returns an emission
 * float for a type at a given time.
 */
namespace SongsOfConquest.Client {
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers. Lantern and Lava continue
    /// the sequence at 16 and 17.
    /// </summary>
    public enum EmissionType
    {
        OpenFlame = 0,         // 0
        WindowLight = 1,       // 1

        Gold = 2,              // 2
        CelestialOre = 3,      // 3
        AncientAmber = 4,      // 4
        GlimmerWeave = 5,      // 5
        GemStones = 6,         // 6
        Silver = 7,            // 7
    
   
        Eyes = 8,              // 8
        RadioActive = 9,       // 9
        Magic = 10,            // 10
        Chaos = 11,            // 11
        Order = 12,            // 12
        Destruction = 13,      // 13
        Creation = 14,         // 14
        Arcana = 15,           // 15

        Lantern = 16,
        Lava = 17
    }

    public interface IEmissionManifest
    {
        /// <summary>
        /// Time is an input, so the same type can yield different values as time changes.
        /// </summary>
        float GetEmission(EmissionType type, float time);
    }
}
