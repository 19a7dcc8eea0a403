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
            // Only the ground point moves; the camera keeps its height.
            Position = new Vector3(position.x, Position.y, position.z);
        }
    }
}
