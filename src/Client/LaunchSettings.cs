using System;
using SongsOfConquest.Client.Autoplay;

namespace SongsOfConquest.Client
{
    public interface ILaunchSettings
    {
        bool EnableExceptionDetector { get; }
        AutoplayerType AutoplayerType { get; }
    }

    /// <summary>
    /// How the client was launched; bound once for the whole program.
    /// </summary>
    [Serializable]
    public class LaunchSettings : ILaunchSettings
    {
        public bool EnableExceptionDetector { get; set; } = true;
        public AutoplayerType AutoplayerType { get; set; } = AutoplayerType.None;
    }
}
