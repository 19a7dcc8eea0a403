/*
 * Declares a previewer that generates a Texture2D from a prefab at a given width and height,
 * resolving to the texture and a path. Its cache can be cleared.
 */
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client {
    public interface IPrefabPreviewer {
        public Async<(Texture2D texture, string path)> GeneratePreview(GameObject prefab, float width, float height, string identifier);
        public void ClearCache();
    }
}
