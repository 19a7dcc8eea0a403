/*
 * Declares a pooled name label set with an id, parent transform, text and color. It is
 * repositioned by anchored position and has a Reset.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client
{
    public interface INameView : IPoolable
    {
        public int id { get; }
        public Transform parent { get; }
        void Set(int id, Transform parentTransform, string text, Color color);
        void Reset();
        void SetPosition(Vector2 newAnchoredPosition);
    }
}
