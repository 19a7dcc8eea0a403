/*
 * Renders preview textures of prefabs on request, one per Tick, and caches them by identifier.
 * GeneratePreview hands back an already completed Async for a live cached texture; otherwise it
 * queues the request and returns a pending Async. Tick later renders that request with
 * RuntimePreviewGenerator, stores the texture and completes the Async. Dispose drops queued
 * requests and destroys the cached textures.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public class PrefabPreviewer : ITickable, IPrefabPreviewer, System.IDisposable
    {
        /// <summary>
        /// The preview camera looks steeply downward and forward, with a larger Y component than Z.
        /// </summary>
        private Vector3 _previewDirection = new Vector3(0, -1.8f, 1);
        private Color _backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0f);

        private struct QueuedPreviewGeneration
        {
            public GameObject Prefab;
            public Async<(Texture2D, string)> CompletionAsync;
            public float Width;
            public float Height;
            public string Identifier;
        }
        
        private const bool orthographicProjection = true;

        private Queue<QueuedPreviewGeneration> _queuedPreviewGenerations = new Queue<QueuedPreviewGeneration>();
        private Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Reused buffer for billboard lookups, so each preview render does not allocate a new
        /// list.
        /// </summary>
        private List<Billboard> _billboards = new List<Billboard>(64);
        
        public Async<(Texture2D, string)> GeneratePreview(GameObject prefab, float width, float height, string identifier)
        {
            if (_cache.ContainsKey(identifier))
            {
                // Unity's null check is true for a texture that has been destroyed, so an entry
                // like that counts as missing.
                if (_cache[identifier] != null)
                {
                    return Async<(Texture2D, string)>.MakePrecompleted((_cache[identifier], identifier));
                }
                else
                {
                    // The dead entry is removed so the request below queues a fresh render.
                    _cache.Remove(identifier);
                }
            }

            QueuedPreviewGeneration queuedPreviewGeneration = new QueuedPreviewGeneration()
            {
                CompletionAsync = new Async<(Texture2D, string)>(),
                Prefab = prefab,
                Width = width,
                Height = height,
                Identifier = identifier,
            };
            
            _queuedPreviewGenerations.Enqueue(queuedPreviewGeneration);
            return queuedPreviewGeneration.CompletionAsync;
        }

        public void ClearCache()
        {
            // Destroyed textures are skipped because they need no second Destroy.
            foreach (var keyValuePair in _cache.Where(kvp => kvp.Value != null))
            {
                Object.Destroy(keyValuePair.Value);
            }

            _cache.Clear();
        }

        public void Tick()
        {
            // Only one request is rendered per frame, which spreads the rendering cost over
            // several frames.
            if (_queuedPreviewGenerations.Count > 0)
            {
                QueuedPreviewGeneration queuedPreviewGeneration = _queuedPreviewGenerations.Dequeue();
                RuntimePreviewGenerator.BackgroundColor = _backgroundColor;
                RuntimePreviewGenerator.PreviewDirection = _previewDirection;
                RuntimePreviewGenerator.OrthographicMode = orthographicProjection;
                RuntimePreviewGenerator.Padding = -0.1f;
                // Width and height are truncated to whole pixels, so 127.9 becomes 127.
                Texture2D texture = RuntimePreviewGenerator.GenerateModelPreview(queuedPreviewGeneration.Prefab.transform, (int)queuedPreviewGeneration.Width, (int)queuedPreviewGeneration.Height, true, InstantiationCallback);

                // If two requests with the same identifier were queued, the first texture stays
                // cached. The second is still returned to its caller but is not cached.
                if (!_cache.ContainsKey(queuedPreviewGeneration.Identifier))
                {
                    _cache.Add(queuedPreviewGeneration.Identifier, texture);
                }
                queuedPreviewGeneration.CompletionAsync.Complete((texture, queuedPreviewGeneration.Identifier));
            }
        }

        void InstantiationCallback(Transform transform, Camera cam)
        {
            // This overload of GetComponentsInChildren refills the shared list, and each billboard
            // then faces the preview camera.
            transform.GetComponentsInChildren<Billboard>(_billboards);
            for (int i = 0, count = _billboards.Count; i < count; i++)
            {
                _billboards[i].SetCamera(cam);
            }
        }

        public void Dispose()
        {
            _queuedPreviewGenerations.Clear();
            ClearCache();
        }
    }
}
