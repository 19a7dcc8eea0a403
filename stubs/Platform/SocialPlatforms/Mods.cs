// Stand-in for the game's mod and account namespaces: no profanity filter runs on this platform.
using System.Threading;
using Cysharp.Threading.Tasks;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Mods
{
    public interface IProfanityCacheManager
    {
        bool ShouldFilterProfanitiesOnThisPlatform();
        UniTask<bool> IsMapFiltered(string path, CancellationToken cancellationToken = default);
    }

    // Consoles would filter custom maps; with no filter service here every map passes.
    public class ProfanityCacheManager : IProfanityCacheManager
    {
        private readonly PlatformInformation _platformInformation;

        public ProfanityCacheManager(PlatformInformation platformInformation)
        {
            _platformInformation = platformInformation;
        }

        public bool ShouldFilterProfanitiesOnThisPlatform() => PlatformMask.Consoles.Includes(_platformInformation.Platform);

        public UniTask<bool> IsMapFiltered(string path, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(true);
        }
    }
}

namespace SongsOfConquest.Client.GameSystems.Mods
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Authentication
{
    internal static class NamespaceMarker
    {
    }
}
