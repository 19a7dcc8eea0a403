/*
 * At start, replaces the camera's culling matrix with a huge orthographic box about 99999 units
 * wide, so objects are practically never frustum-culled. The box is shifted by half its depth, so
 * it reaches both in front of and behind the camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class DisableCameraCulling : MonoBehaviour
{
    private void Start()
    {
        var cam = GetComponent<Camera>();
        cam.cullingMatrix = Matrix4x4.Ortho(-99999, 99999, -99999, 99999, 0.001f, 99999) *
                            Matrix4x4.Translate(Vector3.forward * -99999 / 2) *
                            cam.worldToCameraMatrix;
    }
}
