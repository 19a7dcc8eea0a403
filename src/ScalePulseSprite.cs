/*
 * On start, kills any tweens on the transform and then plays an endless punch-scale with the given
 * strength and duration, using two vibrations and yoyo looping.
 */
using DG.Tweening;
using UnityEngine;

public class ScalePulseSprite : MonoBehaviour
{
    [SerializeField] 
    private Transform _spriteToPulse;
    [SerializeField]
    private float _scale;
    [SerializeField]
    private float _speed;

    void Start()
    {
        _spriteToPulse.DOKill();
        _spriteToPulse.DOPunchScale(new Vector3(_scale, _scale, _scale), _speed, 2).SetLoops(-1, LoopType.Yoyo);
    }
}
