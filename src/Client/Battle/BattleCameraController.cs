using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // The battlefield camera.
    public class BattleCameraController : AbstractCameraController
    {
        public BattleCameraController(Settings settings) : base(settings)
        {
        }

        public void SnapToPosition(Vector3 position)
        {
            Position = position;
        }
    }
}
