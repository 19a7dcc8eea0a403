using Fennelia.Utilities;

namespace SongsOfConquest.Client.Settings
{
    // Size of the interface, from the default upwards.
    public enum UISize
    {
        Default = 0,
        Medium = 1,
        Large = 2,
        Double = 3,
        STEAM_DECK = 4,
        Touch = 5
    }

    // Other spellings the HUD code uses for the UI sizes.
    public static class UISizes
    {
        public const UISize Medium = UISize.Medium;
    }

    public static class HUDUISize
    {
        public const UISize Enhanced = UISize.Medium;
    }

    public static class HUDSmall
    {
        public static class HUDUISize
        {
            public const UISize Medium = UISize.Medium;
        }
    }

    public enum GraphicsQuality
    {
        Low,
        Medium,
        High,
        Ultra
    }

    public enum EnergySaveType
    {
        Off,
        Balanced,
        Maximum
    }

    public static class RenderScaleSettings
    {
        // The render scale a quality level starts with.
        public static float GetDefaultValues(GraphicsQuality quality)
        {
            switch (quality)
            {
                case GraphicsQuality.Low:
                    return 0.75f;
                case GraphicsQuality.Medium:
                    return 0.85f;
                default:
                    return 1f;
            }
        }
    }

    public static class ContentProfileExtensions
    {
        // Profiles run from the narrowest to the widest, so a profile includes content of its own
        // tier and of every narrower one.
        public static bool IsIncludedInProfile(this ContentProfileType profile, ContentProfileType content)
        {
            return content <= profile;
        }
    }
}
