// Stand-in for the mod browser service: its list of mods is empty, so no mod is ever found.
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
        private readonly List<IModReference> _mods = new List<IModReference>();

        public bool IsSetup => true;

        public UniTask<IModReference> LoadModReference(string modId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return UniTask.FromResult(_mods.Find(mod => mod.Id == modId));
        }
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
