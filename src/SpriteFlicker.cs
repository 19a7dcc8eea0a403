/*
 * Flickers a sprite by adding two sine waves to a base strength and applying the result either to
 * its RGB or to its alpha. The base strength blends from night to day using Atmosphere.time. Each
 * frame starts from a stored base color, so the scaling never compounds across frames.
 * SetColorDelayed replaces that base color at the next Update.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Selection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class SpriteFlicker : SelectableIgnoreBehavior
{
    private enum Type
    {
        Additive,
        Alpha
    }

    [SerializeField]
    private Type _type;

    [SerializeField]
    private float _flickerAmt = 0.15f;

    [SerializeField]
    [FormerlySerializedAs("_lightStrength")]
    private float _dayStrength = 0.8f;

    [SerializeField]
    [FormerlySerializedAs("_lightStrength")]
    private float _nightStrength = 0.8f;

    [SerializeField]
    private float _flickerSpeed = 0.4f;

    private SpriteRenderer _spriteRenderer;

    private Color _originalColor;

    private float _timeOffset;

    private bool _haveOverrideColor;

    private Color _overrideColor;

    public void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        // A random phase offset keeps neighbouring sprites out of step.
        _timeOffset = UnityEngine.Random.value * 7f;
        // Captures the sprite's starting color as the flicker base; Reset is also Unity's editor
        // reset message.
        Reset();
    }

    private void Start()
    {
        _spriteRenderer.shadowCastingMode = ShadowCastingMode.Off;
    }

    private void Reset()
    {
        if (!(_spriteRenderer == null))
        {
            _originalColor = _spriteRenderer.color;
        }
    }

    public void SetColorDelayed(Color color, float delay)
    {
        _overrideColor = color;
        _haveOverrideColor = true;
    }

    private void Update()
    {
        if (_haveOverrideColor)
        {
            _originalColor = _overrideColor;
            _haveOverrideColor = false;
        }

        float phase = (Time.time + _timeOffset) * _flickerSpeed;
        // Mathf.Lerp clamps the blend factor, so an Atmosphere.time below 0 or above 1 yields the
        // plain night or day strength.
        float lightStrength = Mathf.Lerp(_nightStrength, _dayStrength, Atmosphere.time);
        float intensity = Mathf.Sin(phase * 7f) * _flickerAmt + Mathf.Sin(phase * 3f) * _flickerAmt + lightStrength;
        Color originalColor = _originalColor;
        switch (_type)
        {
            case Type.Additive:
            {
                originalColor.r *= intensity;
                originalColor.g *= intensity;
                originalColor.b *= intensity;
                // Additive mode scales the base RGB and keeps the renderer's current alpha.
                _spriteRenderer.color = new Color(originalColor.r, originalColor.g, originalColor.b, _spriteRenderer.color.a);
                break;
            }
            case Type.Alpha:
            {
                originalColor.a *= intensity;
                // Alpha mode scales only the base alpha and keeps the renderer's current RGB.
                _spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, originalColor.a);
                break;
            }
            default:
                throw new NotImplementedException("Missing implementation for " + _type);
        }
    }
}
