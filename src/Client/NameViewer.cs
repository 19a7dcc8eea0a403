/*
 * Keeps a set of pooled name labels keyed by an integer id, and moves each one every frame to the
 * screen position of the world transform it follows. Subclasses decide which names exist by
 * implementing SpawnAll and calling SpawnName and DespawnName. ToggleForceCreateNames clears
 * everything and rebuilds with the new flag. The constructor subscribes to
 * Canvas.willRenderCanvases, so positions update just before canvases render. Dispose unsubscribes
 * and despawns all.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public interface INameViewer
    {
        public IUIPool<INameView> pool { get; }
    }

    public abstract class AbstractNameViewer : IInitializable, IDisposable
    {
        protected bool ForceCreateNameNodes { get; set; }

        private readonly Canvas _canvas;

        private IUIPool<INameView> _nameNodePool;
        private System.Collections.Generic.List<INameView> _views = new System.Collections.Generic.List<INameView>();
        private System.Collections.Generic.Dictionary<int, INameView> _viewLookup = new System.Collections.Generic.Dictionary<int, INameView>();

        protected AbstractNameViewer(Canvas canvas, IUIPool<INameView> pool, bool forceCreateNameNodes)
        {
            _canvas = canvas;
            _nameNodePool = pool;
            ForceCreateNameNodes = forceCreateNameNodes;

            // This is subscribed in the constructor rather than Initialize, so positioning runs as
            // soon as the object exists.
            Canvas.willRenderCanvases += CanvasUpdate;
        }

        public virtual void Initialize()
        {

        }

        public virtual void Dispose()
        {
            Canvas.willRenderCanvases -= CanvasUpdate;
            DespawnAll();
        }

        protected abstract void SpawnAll();

        protected void SpawnName(int id, string localizedName, Transform viewNode, bool wasForceCreated, Color color)
        {
            // Skips duplicate ids, missing anchors, and force-created nodes while forcing is off.
            // For example, a second SpawnName with id 5 leaves the first label untouched.
            if (_viewLookup.ContainsKey(id)) return;
            if (viewNode == null) return;
            if (!ForceCreateNameNodes && wasForceCreated) return;

            var view = _nameNodePool.Spawn();
            view.Set(id, viewNode, localizedName, color);
            _views.Add(view);
            _viewLookup.Add(id, view);
        }

        protected void DespawnAll()
        {
            // Clears local bookkeeping without calling Reset on each view; the pool's DespawnAll
            // reclaims them.
            _views.Clear();
            _viewLookup.Clear();
            _nameNodePool.DespawnAll();
        }

        protected void DespawnName(int id)
        {
            if (!_viewLookup.ContainsKey(id)) return;

            Despawn(_viewLookup[id]);
        }

        private void Despawn(INameView view)
        {
            _views.Remove(view);
            _viewLookup.Remove(view.id);

            view.Reset();
            _nameNodePool.Despawn(view);
        }

        protected void ToggleForceCreateNames(bool enable)
        {
            DespawnAll();
            ForceCreateNameNodes = enable;
            SpawnAll();
        }

        private void CanvasUpdate()
        {
            // Offset half of RT resolution
            Vector2 offset = new Vector2(_canvas.pixelRect.width, _canvas.pixelRect.height) * 0.5f;

            // Account for the canvasScaler
            offset /= _canvas.scaleFactor;

            // Example: with a 1920x1080 pixel rect and scale factor 2, offset is (480, 270). A
            // world point at screen (1920, 1080) scales to (960, 540) and is placed at (480, 270),
            // so positions are relative to the canvas center.
            for (int i = 0; i < _views.Count; i++)
            {
                var view = _views[i];

                Vector2 viewPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, view.parent.position);

                // Account for the canvasScaler
                viewPoint /= _canvas.scaleFactor;

                view.SetPosition(viewPoint - offset);
            }
        }
    }
}
