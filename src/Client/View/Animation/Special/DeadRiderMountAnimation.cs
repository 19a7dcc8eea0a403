/*
 * Runs a sprite leftward and hides it once it is far away, starting when the animator found above
 * its parent fires a trigger. Each enable hides the sprite and resets its position and speed;
 * Update then speeds it up by _acceleration per second, capped at _maxSpeed.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View.Animation.Special {
	public class DeadRiderMountAnimation : MonoBehaviour {
		private ISpriteAnimator _animator;
		private SpriteRenderer _spriteRenderer;

		[SerializeField] private float _maxSpeed = 2f;
		[SerializeField] private float _acceleration = 10f;

		private bool _isRunning;
		private float _speed;

		private void Awake() {
			_spriteRenderer = GetComponent<SpriteRenderer>();
			_animator = transform.parent.GetComponentInParent<ISpriteAnimator>();
		}

		private void OnEnable() {
			_spriteRenderer.enabled = false;

			_animator.OnTrigger += HandleTrigger;
			_isRunning = false;
			_spriteRenderer.transform.localPosition = Vector3.zero;
			_speed = 0f;
		}

		private void OnDisable() {
			_animator.OnTrigger -= HandleTrigger;
		}

		private void HandleTrigger() {
			_isRunning = true;
			_spriteRenderer.enabled = true;
			
			// The first step is three frames of top speed, e.g. 2 × 0.016 × 3 ≈ 0.096 units, so
			// the sprite already moves on the trigger frame.
			var speed = (_maxSpeed * Time.smoothDeltaTime) * 3;

			Move(speed);
		}

		private void Update() {
			if (_isRunning) {
				if (_speed < _maxSpeed) {
					_speed += Time.deltaTime * _acceleration;

					if (_speed > _maxSpeed) {
						_speed = _maxSpeed;
					}
				}
				
				Move(_speed * Time.deltaTime);
			}
		}

		private void Move(float value) {
			_spriteRenderer.transform.localPosition += Vector3.left * value;

			if (Mathf.Abs(_spriteRenderer.transform.localPosition.x) > 16f) {
				_isRunning = false;
				_spriteRenderer.enabled = false;
			}
		}
	}
}
