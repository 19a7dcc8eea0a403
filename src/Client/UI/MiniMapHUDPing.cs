/*
 * Plays a one-shot minimap ping. Each circle starts at zero scale, grows to targetScale and fades
 * out over _duration, and starts _delay seconds after the previous circle.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    public class MiniMapHUDPing : MonoBehaviour
    {
        [SerializeField] private List<Image> _circles = new List<Image>();

        [SerializeField] private float _delay = 0.1f;

        [SerializeField] private float _duration = 0.1f;

        [SerializeField]
        private float targetScale = 1.4f;
        
        private void Awake()
        {
            for (var i = 0; i < _circles.Count; i++)
            {
                _circles[i].transform.localScale = Vector3.zero;
                _circles[i].transform.DOScale(targetScale, _duration).SetDelay(i * _delay);
                _circles[i].DOFade(0, _duration).SetDelay(i * _delay);
            }

            // Example: three circles with a duration of 0.1 seconds destroy the object at 0.4
            // seconds.
            Destroy(gameObject, _circles.Count * _duration + 0.1f);
        }
    }
}
