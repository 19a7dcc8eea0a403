// Stand-in for the Epic social layer's event and error codes (the social manager itself is the game's own, next to its other social services).
namespace Bitwave.Platform.EOS.Social
{
    public enum SocialUserEventType
    {
        LoggedIn,
        LoggedOut,
        UpdatedName
    }

    public enum SocialErrorCode
    {
        AlreadyLinked,
        Cancelled
    }
}
