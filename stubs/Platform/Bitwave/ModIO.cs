// Stand-in for the mod browser service: it lists one published map mod; offline, a download is refused.
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Bitwave.Platform.ModIO
{
    public interface IModReference
    {
        string Id { get; }
        string Name { get; }
        string CreatorName { get; }
        IEnumerable<string> Tags { get; }

        bool IsInstalled();
        UniTask<Texture2D> LoadImage();
        UniTask<(bool success, string error)> Install();
    }

    public interface IModManager
    {
        bool IsSetup { get; }

        UniTask<IModReference> LoadModReference(string modId, CancellationToken cancellationToken = default);
    }

    public class ModManager : IModManager
    {
        private readonly List<IModReference> _mods = new List<IModReference> { new ModReference("1001", "Frozen Isles", "Mapmaker", "Adventure", "2 players") };

        public bool IsSetup => true;

        public UniTask<IModReference> LoadModReference(string modId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(_mods.Find(mod => mod.Id == modId));
        }
    }

    // A published mod as the service describes it; nothing is downloaded, as no one is signed in to the service.
    public class ModReference : IModReference
    {
        public ModReference(string id, string name, string creatorName, params string[] tags)
        {
            Id = id;
            Name = name;
            CreatorName = creatorName;
            Tags = tags;
        }

        public string Id { get; }
        public string Name { get; }
        public string CreatorName { get; }
        public IEnumerable<string> Tags { get; }

        public bool IsInstalled() => false;

        public UniTask<Texture2D> LoadImage() => UniTask.FromResult<Texture2D>(null);

        public UniTask<(bool success, string error)> Install() => UniTask.FromResult((false, "Not signed in to the mod service."));
    }
}

namespace Bitwave.Platform.ModIO
{
    // Which page the mod browser opens on.
    public enum BrowserStartMode
    {
        Browser,
        SetupFromMapOfTheWeek,
    }
}
