/*
 * Pulses a graphic's alpha while enabled: the alpha is set to the start value, then a DOTween fade
 * loops forever back and forth, half the duration each way, e.g. 0.6 s out and 0.6 s back for 1.2
 * s; disabling kills the loop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.View.UI {
	public class UIBlinker : MonoBehaviour {
		[SerializeField]
		private Graphic _targetGraphic;
		[SerializeField, Range(0f, 1f)]
		private float _fromAlpha = 0.5f;
		[SerializeField, Range(0f, 1f)]
		private float _toAlpha = 1f;
		[SerializeField, Tooltip("Duration in seconds.")]
		private float _duration = 1.2f;

		private Tween _animation;

		private void OnEnable() {
			if (_targetGraphic != null) {
				Color animatedColor = _targetGraphic.color;

				animatedColor.a = _fromAlpha;
				
				_targetGraphic.color = animatedColor;
				
				_animation = _targetGraphic.DOFade(_toAlpha, _duration / 2f).SetEase(Ease.OutCubic).SetLoops(-1, LoopType.Yoyo).OnKill(() => { _animation = null; });
			}
		}

		private void OnDisable() {
			_animation?.Kill();
		}
	}
}
