// Stand-in for the tween library's plug-in option structs: per-tween settings read while interpolating.
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
        public bool snapping;
    }

    public struct VectorOptions
    {
        public bool snapping;
    }

    public struct ColorOptions
    {
        public bool alphaOnly;
    }

    public struct NoOptions
    {
    }
}
