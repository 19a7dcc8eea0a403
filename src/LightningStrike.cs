/*
 * Each time the object is enabled, fades the light linearly from _startIntensity to zero over
 * _lightFadeDuration. It hides the sprite container once _spriteVisibleDuration has passed.
 */
using UnityEngine;

public class LightningStrike : MonoBehaviour
{
    [SerializeField]
    private float _startIntensity = 8f;

    [SerializeField]
    private float _lightFadeDuration = 0.3f;

    [SerializeField]
    private float _spriteVisibleDuration = 0.1f;

    [SerializeField]
    private Light _light;

    [SerializeField]
    private GameObject _spriteContainer;

    private bool _play;

    private float _currentCountdown;

    private void OnEnable()
    {
        _play = true;
        _currentCountdown = _lightFadeDuration;
        _spriteContainer.SetActive(value: true);
    }

    private void Update()
    {
        if (_play)
        {
            _currentCountdown -= Time.deltaTime;
            // Halfway through the fade, the intensity is half of _startIntensity.
            float intensity = _currentCountdown / _lightFadeDuration * _startIntensity;
            _light.intensity = intensity;
            if (_currentCountdown <= 0f)
            {
                _play = false;
            }

            // With 0.3 and 0.1, the sprite is hidden once the countdown reaches 0.2, which is 0.1
            // seconds after enabling.
            if (_currentCountdown <= _lightFadeDuration - _spriteVisibleDuration)
            {
                _spriteContainer.SetActive(value: false);
            }
        }
    }
}
