// Stand-in for the game toolkit's content profiles: which tier of content a build or a piece of content belongs to.
using System;

namespace Fennelia.Utilities
{
    // Ordered from the narrowest to the widest profile; the values leave gaps for tiers in between.
    public enum ContentProfileType
    {
        Playtest = 0,
        Total_War = 10,
        Developer50 = 50,
        Developer75 = 75,
        DebugMaps = 200,
        AdventureEditor = 300,
        TEST = 400,
        NotUsed = 1000
    }

    // Tags an enum value (or other member) with the profile it belongs to.
    [AttributeUsage(AttributeTargets.All)]
    public class ContentProfileAttribute : Attribute
    {
        public ContentProfileType type;

        public ContentProfileAttribute(ContentProfileType type)
        {
            this.type = type;
        }
    }
}
