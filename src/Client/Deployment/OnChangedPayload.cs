/*
 * Carries a single validity flag with each deployment change notification.
 */
namespace SongsOfConquest.Client.Deployment
{
    public struct OnChangedPayload
    {
        public bool IsValid;
    }
}
