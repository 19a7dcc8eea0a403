/*
 * Declares a pooled, disposable minimap marker. It is configured through setters for map and HUD
 * size, position, type, sprite, team color, scale, parent, sibling order, selection, details and
 * id.
 */
using Fennelia.ZenjectExtensions;
using SongsOfConquest.Common.Details;
using System;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    public interface IMinimapObjectBehavior : IPoolable, IDisposable
    {
        void SetSize(int2 mapSize, int2 hudSize);
        void SetPosition(int2 point, int2 size);
        void SetType(MinimapObjectType type);
        void SetSprite(Sprite sprite);
        /// <summary>
        /// Lets callers check whether SetSprite applies before they call it.
        /// </summary>
        bool CanSetSprite();
        void SetColor(int team);
        void SetScale(float scale);
        void SetParent(Transform mapEntityParent);
        void SetAsLastSibling();
        void SetSelected(bool selected);
        void SetDetails(IDetails details);
        void SetId(int id);
    }
}
