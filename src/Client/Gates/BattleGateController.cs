/*
 * Animates a battle gate: its two doors open while troops stand on the gate's tile and close once
 * the tile is empty, and damage-stage objects are swapped as its health falls. Troop step events
 * keep a list of troop ids on the tile. CheckState turns that count into a pending state and marks
 * it dirty, and Update applies the pending state later, so a burst of steps resolves to one door
 * motion. Health change events pick a stage from the remaining health percent and play damage or
 * destroy feedbacks. Subscriptions and the first stage are set only when a map entity is injected.
 */
using Fennelia.Sound;
using MoreMountains.Feedbacks;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Entities;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Gates
{
	public class BattleGateController : MonoBehaviour
	{
		[SerializeField] private MMFeedbacks _damageFeedbacks;
		[SerializeField] private MMFeedbacks _destroyFeedbacks;
		[SerializeField] private Transform _eastDoor;
		[SerializeField] private Transform _westDoor;
		[SerializeField] private GameObject[] _highHealthObjects;
		[SerializeField] private GameObject[] _mediumHealthObjects;
		[SerializeField] private GameObject[] _lowHealthObjects;

		[Inject(Optional = true)] private IMapEntity _gameEntity;
		[Inject(Optional = true)] private IBattleTroopMovementDetector _movementDetector;
		[Inject(Optional = true)] private ISoundManager _soundManager;

		private IHealthComponent _healthComponent;
		
		/// <summary>
		/// Target state for the next Update to apply, not what the doors currently show.
		/// </summary>
		private GateState _currentState = GateState.Closed;
		/// <summary>
		/// _isDirty and _dirtyTimer delay applying _currentState; the timer only counts while a
		/// change is pending.
		/// </summary>
		private bool _isDirty;
		private float _dirtyTimer;
		/// <summary>
		/// Tile the entering troop came from; Open reads it to choose which way the doors swing.
		/// </summary>
		private Vector2Int _lastFrom;

		/// <summary>
		/// Both flags start false, so the first Open or Close always runs; afterwards each blocks a
		/// repeat of itself until the other runs.
		/// </summary>
		private bool _isOpen;
		private bool _isClosed;

		[Inject]
		public void Initialize()
		{
			// Without an entity there is no tile to compare steps against, so the gate neither
			// reacts to steps nor sets its starting stage.
			if (_gameEntity == null)
			{
				return;
			}
			if (_movementDetector != null)
			{
				_movementDetector.OnTroopStepped += HandleTroopStepped;
			}
			if (_gameEntity.TryGetComponent<IHealthComponent>(out var healthComponent))
			{
				_healthComponent = healthComponent;
				_healthComponent.OnHealthChanged += HandleHealthLost;
			}

			// The gate starts with only the high-health objects shown.
			SetHealth(GateHealth.High);
		}

		private enum GateState
		{
			Closed,
			Open,
			Destroyed
		}
		
		private enum GateHealth
		{
			High,
			Medium,
			Low
		}
		
		private void HandleTroopStepped(StepPayload payload)
		{
			if (payload.to == _gameEntity.Position)
			{
				// Checking first keeps each troop id in the list once, even if a step onto the
				// tile is reported twice.
				if (!_troopsOnGate.Contains(payload.id))
				{
					_troopsOnGate.Add(payload.id);					
				}
				
				CheckState(payload);
			}
			else if (payload.from == _gameEntity.Position)
			{
				if (_troopsOnGate.Contains(payload.id))
				{
					_troopsOnGate.Remove(payload.id);					
				}

				CheckState(payload);
			}
		}

		private void CheckState(StepPayload payload)
		{
			var numTroops = _troopsOnGate.Count;
			
			// Counts above 1 leave the pending state unchanged, so a second troop arriving keeps
			// the gate open and keeps the first troop's origin in _lastFrom.
			switch (numTroops)
			{
				case 0:
				{
					_currentState = GateState.Closed;
					_isDirty = true;
					break;
				}
				case 1:
				{
					_currentState = GateState.Open;
					_lastFrom = payload.from;
					_isDirty = true;
					break;
				}
			}
		}
		
		private void Update()
		{
			if (!_isDirty)
			{
				return;
			}
			// The timer accumulates frame time, so at 60 fps a change waits about six frames. Only
			// the latest _currentState is applied, so an open followed by a close within that
			// window gives just a Close.
			_dirtyTimer += Time.deltaTime;

			if (_dirtyTimer < 0.1f)
			{
				return;
			}
			_isDirty = false;
			_dirtyTimer = 0f;
			
			switch (_currentState)
			{
				case GateState.Open:
				{
					Open(_lastFrom);
					break;
				}
				case GateState.Closed:
				{
					Close();
					break;
				}
			}			
		}
		
		private void HandleHealthLost(HealthChangePayload payload)
		{
			// Thresholds are strict: 0.66 gives Medium and 0.33 gives Low. At 0 or below only the
			// destroy feedbacks play, and the last stage objects stay shown.
			if (payload.ResultingHealthPercent > 0.66f)
			{
				_damageFeedbacks.PlayFeedbacks(transform.position);
				SetHealth(GateHealth.High);
			}
			else if (payload.ResultingHealthPercent > 0.33f)
			{
				_damageFeedbacks.PlayFeedbacks(transform.position);
				SetHealth(GateHealth.Medium);
			}
			else if (payload.ResultingHealthPercent > 0f)
			{
				_damageFeedbacks.PlayFeedbacks(transform.position);
				SetHealth(GateHealth.Low);
			}
			else
			{
				_destroyFeedbacks.PlayFeedbacks(transform.position);
			}
		}

		private void Open(Vector2Int from)
		{
			if (_isOpen)
			{
				return;
			}
			
			// Stopping running door tweens keeps a half-finished close from fighting the new
			// rotation.
			_eastDoor.DOKill();
			_westDoor.DOKill();
			
			// A troop coming from a smaller x gives -1, so the east door turns to +114 degrees and
			// the west door to -114. Equal or greater x gives the mirror image.
			var rotationDir = from.x < _gameEntity.Position.x ? -1 : 1;
			_eastDoor.DOLocalRotate(new Vector3(0f, -114 * rotationDir, 0f), 0.6f)
				.SetEase(Ease.OutBack);
			_westDoor.DOLocalRotate(new Vector3(0f, 114 * rotationDir, 0f), 0.6f)
				.SetEase(Ease.OutBack);
			_soundManager.PostEvent("Battle_GateOpen", gameObject);
			_isOpen = true;
			_isClosed = false;
		}

		private void Close()
		{
			if (_isClosed)
			{
				return;
			}
			
			_eastDoor.DOKill();
			_westDoor.DOKill();
			
			// Closing returns both doors to zero rotation over 1.5 s, slower than the 0.6 s
			// opening.
			_eastDoor.DOLocalRotate(new Vector3(0f, 0f, 0f), 1.5f)
				.SetEase(Ease.InOutSine);
			_westDoor.DOLocalRotate(new Vector3(0f, 0f, 0f), 1.5f)
				.SetEase(Ease.InOutSine);
			_soundManager.PostEvent("Battle_GateClose", gameObject);
			_isClosed = true;
			_isOpen = false;
		}

		private void OnDestroy()
		{
			if (_movementDetector != null)
			{
				_movementDetector.OnTroopStepped -= HandleTroopStepped;				
			}
			if (_healthComponent != null)
			{
				_healthComponent.OnHealthChanged -= HandleHealthLost;
			}
		}

		/// <summary>
		/// Exactly one of the three object groups ends up active for the given stage.
		/// </summary>
		private void SetHealth(GateHealth health)
		{
			for (var i = 0; i < _lowHealthObjects.Length; i++)
			{
				_lowHealthObjects[i].SetActive(health == GateHealth.Low);
			}
			
			for (var i = 0; i < _mediumHealthObjects.Length; i++)
			{
				_mediumHealthObjects[i].SetActive(health == GateHealth.Medium);
			}
			
			for (var i = 0; i < _highHealthObjects.Length; i++)
			{
				_highHealthObjects[i].SetActive(health == GateHealth.High);
			}
		}

		private readonly System.Collections.Generic.List<int> _troopsOnGate = new();
	}
}
