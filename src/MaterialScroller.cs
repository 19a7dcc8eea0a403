/*
 * Steps a shared material's texture offset by multiples of _offset, and resets it to zero when
 * disabled.
 */
using UnityEngine;

public class MaterialScroller : MonoBehaviour
{
    [SerializeField]
    private Material _material;

    [SerializeField]
    private Vector2 _offset = Vector2.zero;

    [SerializeField]
    private float _speed = 1f;

    private void Update()
    {
        float period = 1f / Mathf.Max(_offset.x, _offset.y);
        float timeInPeriod = Time.realtimeSinceStartup * _speed % period;
        // Rounding makes the offset jump in steps. With _offset (0.25, 0) and speed 1, the period
        // is 4, and the offset steps through 0, 0.25, 0.5, 0.75 and 1, one step per second.
        _material.mainTextureOffset = _offset * Mathf.RoundToInt(timeInPeriod);
    }

    private void OnDisable()
    {
        _material.mainTextureOffset = Vector2.zero;
    }
}
