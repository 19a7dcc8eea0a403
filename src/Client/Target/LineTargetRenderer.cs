using System;
using SongsOfConquest.Client.Grid.Rendering;
using UnityEngine;

namespace SongsOfConquest.Client.Target
{
    // The line from a caster to its target.
    public interface ILineTargetRenderer
    {
        void Draw(Vector3 from, Vector3 to);
        void Clear();
    }

    /// <summary>
    /// Owns the line drawn from a caster to its target; it starts empty, and its line object
    /// goes away with it.
    /// </summary>
    public class LineTargetRenderer : ILineTargetRenderer, IDisposable
    {
        private LineRenderer _line;

        public LineTargetRenderer(Settings settings)
        {
            var parent = new GameObject("LineTarget").transform;
            parent.gameObject.layer = settings.Layer;
            _line = GridUtils.CreateLine(parent, settings.LineSettings, settings.RenderQueue);
            _line.positionCount = 0;
        }

        public void Draw(Vector3 from, Vector3 to)
        {
            _line.positionCount = 2;
            _line.SetPositions(new[] { from, to });
        }

        public void Clear()
        {
            _line.positionCount = 0;
        }

        public void Dispose()
        {
            if (_line != null)
            {
                UnityEngine.Object.Destroy(_line.transform.parent.gameObject);
                _line = null;
            }
        }

        [Serializable]
        public class Settings
        {
            public GridUtils.LineSettings LineSettings = new GridUtils.LineSettings();
            [Fennelia.Cartography.Internal.Utilities.SingleLayer] public int Layer;
            public int RenderQueue = 2600;
        }
    }
}
