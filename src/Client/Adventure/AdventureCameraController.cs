using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // The adventure map camera.
    public class AdventureCameraController : AbstractCameraController
    {
        // A fixed panning speed for recordings; zero means the normal panning.
        public static float2 FIXED_PANNING;

        public AdventureCameraController(Settings settings) : base(settings)
        {
        }

        public void SnapToPosition(Vector3 position)
        {
            Position = position;
        }
    }
}
