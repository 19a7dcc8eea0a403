// Stand-in for the UI extensions' UILineRenderer: holds the polyline points it would draw.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Vector2[] _points = new Vector2[0];

        public Vector2[] Points
        {
            get { return _points; }
            set { _points = value ?? new Vector2[0]; }
        }
    }
}
