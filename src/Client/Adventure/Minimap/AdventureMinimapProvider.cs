/*
 * Supplies the minimap with the current map's metadata image as its base texture and no realtime
 * texture. It relays the cartography rebuild event as OnMapChanged so listeners can refresh.
 */
using System;
using Fennelia.Cartography;
using Minimap;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    public class AdventureMinimapProvider : IMinimapProvider, IDisposable
    {
        public Action OnMapChanged { get; set; }

        /// <summary>
        /// Null makes consumers such as MinimapHUD.UpdateTexture fall back to BaseTexture.
        /// </summary>
        public Texture2D RealtimeBaseTexture => null;
        public Texture2D BaseTexture => _mapProvider.GetMap().Metadata.Image.Texture;

        private ICartographyFacade _cartography;
        private IMapProvider _mapProvider;

        [Inject]
        public AdventureMinimapProvider(ICartographyFacade cartography, IMapProvider mapProvider)
        {
            _cartography = cartography;
            _mapProvider = mapProvider;

            _cartography.OnRebuilt += HandleRebuilt;
        }

        public void Dispose()
        {
            // The subscription is made in the constructor, so Dispose must run to detach from the
            // cartography facade.
            _cartography.OnRebuilt -= HandleRebuilt;
        }

        private void HandleRebuilt()
        {
            OnMapChanged?.Invoke();
        }
    }
}
