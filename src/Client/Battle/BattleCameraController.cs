using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // The battlefield camera.
    public class BattleCameraController : AbstractCameraController
    {
        public static float2 FIXED_PANNING;

        public BattleCameraController(Settings settings) : base(settings)
        {
        }

        public void SnapToPosition(Vector3 position)
        {
            Position = position;
        }
    }
}
