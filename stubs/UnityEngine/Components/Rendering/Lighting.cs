// Stand-in for the engine's lighting and scene-look settings: Light, WindZone, RenderSettings and post-processing Volume hold their values; nothing is lit.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        [SerializeField] private float lightIntensity = 1f;
        [SerializeField] private Color lightColor = Color.white;
        [SerializeField] private float lightShadowStrength = 1f;

        public float intensity
        {
            get => lightIntensity;
            set => lightIntensity = value;
        }

        public Color color
        {
            get => lightColor;
            set => lightColor = value;
        }

        public float shadowStrength
        {
            get => lightShadowStrength;
            set => lightShadowStrength = value;
        }
    }

    public sealed class WindZone : Component
    {
        [SerializeField] private float zoneWindMain = 1f;

        public float windMain
        {
            get => zoneWindMain;
            set => zoneWindMain = value;
        }
    }

    public static class RenderSettings
    {
        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [SerializeField] private float volumeWeight = 1f;

        public float weight
        {
            get => volumeWeight;
            set => volumeWeight = value;
        }
    }
}
