/*
 * Flickers a light by adding two sine waves to a base intensity, giving _lightStrength ± 2 ×
 * _flickerAmt, which is 0.5 to 1.1 with the defaults.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    [SerializeField]
    private Light _light;

    [SerializeField]
    private float _flickerAmt = 0.15f;

    [SerializeField]
    private float _lightStrength = 0.8f;

    [SerializeField]
    private float _flickerSpeed = 0.4f;

    private float timeOffset;

    public void Start()
    {
        // A random phase offset keeps several lights from flickering in step.
        timeOffset = Random.value * 7f;
    }

    private void Update()
    {
        float phase = (Time.time + timeOffset) * _flickerSpeed;
        float intensity = Mathf.Sin(phase * 7f) * _flickerAmt + Mathf.Sin(phase * 3f) * _flickerAmt + _lightStrength;
        _light.intensity = intensity;
    }
}
