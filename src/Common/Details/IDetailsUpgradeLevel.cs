/*
 * Poolable upgrade-level display with a concrete UITextMesh label and lists of frame and fill
 * GameObjects.
 */
namespace SongsOfConquest.Common.Details
{
    using System.Collections.Generic;
    using SongsOfConquest.Client.UI;
    using UnityEngine;

    public interface IDetailsUpgradeLevel : IUITransform, IPoolable
    {
        UITextMesh Label { get; }
        List<GameObject> Frames { get; }
        List<GameObject> Fills { get; }
    }
}
