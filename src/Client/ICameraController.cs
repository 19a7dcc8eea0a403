using UnityEngine;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// The camera of the map scene: where it looks from, and moving it to bring a point into view.
    /// </summary>
    public interface ICameraController
    {
        Vector3 Position { get; set; }
        Camera Camera { get; }

        /// <summary>
        /// The height of the camera above the ground plane.
        /// </summary>
        float GetDistanceFromGround();

        /// <summary>
        /// Centres the view on the position, plus the offset; instant skips the travel.
        /// </summary>
        void MoveToPosition(Vector3 position, bool isMovingFromRight = false, Vector3 offset = default, bool instant = false);

        /// <summary>
        /// Moves only as far as needed to bring the position inside the screen less the padding,
        /// each given as a fraction of the screen.
        /// </summary>
        void MoveToIncludePosition(Vector3 position, float leftPadding, float rightPadding, float topPadding, float bottomPadding);
    }
}
