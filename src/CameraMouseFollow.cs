/*
 * Moves the object toward a point offset from its starting position by where the mouse sits
 * relative to the viewport centre, smoothing the motion each frame with SmoothDamp.
 */
using UnityEngine;

public class CameraMouseFollow : MonoBehaviour
{
    [SerializeField] float _tolerance = 0.3f;
    [SerializeField] float _dampTime = 0.15f;

    private Vector2 _defaultPos = Vector2.zero;

    private Vector2 _velocity = Vector2.zero;

    // Update is called once per frame
    void Update()
    {
        // The start position is captured on the first frame the stored value is still zero;
        // _velocity carries SmoothDamp's state between frames.
        if (_defaultPos == Vector2.zero)
        {
            _defaultPos = transform.position;
        }

        Vector2 mousePos = (Camera.main.ScreenToViewportPoint(Input.mousePosition) - Vector3.one * 0.5f);
        mousePos = Vector2.ClampMagnitude(mousePos, .5f);

        // Each axis is offset by at most 0.5 times _tolerance; for example, mouse at the
        // right-middle edge gives (0.5, 0), so the target is 0.15 right with the defaults.
        Vector2 target = _defaultPos + Vector2.one * mousePos * _tolerance;
        Vector2 goalPos = Vector2.SmoothDamp(transform.position, target, ref _velocity, _dampTime);
        transform.position = goalPos;
    }
}
