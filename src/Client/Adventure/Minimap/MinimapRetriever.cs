/*
 * Holds a MinimapHUD reference that is passed in as an object, and wraps its screenshot in an
 * Async result. Any other object, including null, is stored as null. GenerateMinimapTexture then
 * completes immediately with a null texture.
 */
using Fennelia.Utilities;
using UnityEngine;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    public class MinimapRetriever : IMinimapRetriever
    {
        private MinimapHUD _hudInstance;

        public void SetMinimapHUDInstance(object hudInstance)
        {
            _hudInstance = hudInstance as MinimapHUD;
        }

        public Async<Texture2D> GenerateMinimapTexture()
        {
            Async<Texture2D> asyncToReturn = new Async<Texture2D>();

            if (_hudInstance == null)
                asyncToReturn.Complete(null);
            else
            {
                // The returned Async completes only when the HUD's screenshot finishes.
                _hudInstance.GenerateScreenshot().Wait((Texture2D generatedMinimapTexture) =>
                {
                    asyncToReturn.Complete(generatedMinimapTexture);
                }
                );
            }

            return asyncToReturn;
        }
    }
}
