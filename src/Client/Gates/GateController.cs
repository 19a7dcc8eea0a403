/*
 * Swings an adventure-map gate's doors open when a commander steps onto its tile and shut when
 * that commander moves on. Initialize first orients the gate from the decorations on the tiles
 * above and below. It then listens for commander steps. One commander at a time is tracked by id,
 * with -1 meaning the gate is free.
 */
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Gates
{
	public class GateController : MonoBehaviour
	{
		[SerializeField] private Transform _rotationTransform;
		[SerializeField] private Transform _eastDoor;
		[SerializeField] private Transform _westDoor;

		[Inject] private IMapManager _mapManager;
		[Inject(Optional = true)] private IMapEntity _gameEntity;
		[Inject(Optional = true)] private ICommanderMovementDetector _commanderMovementDetector;
		
		/// <summary>
		/// Id of the commander currently holding the gate open, or -1 when none does.
		/// </summary>
		private int _currentBlockingCommanderId = -1;

		[Inject]
		public void Initialize()
		{
			if (_gameEntity == null)
			{
				return;
			}
			SetCorrectRotation();
			if (_commanderMovementDetector != null)
			{
				_commanderMovementDetector.OnCommanderStepped += HandleCommanderStepped;
			}
		}

		private bool _isRotated;
		private void SetCorrectRotation()
		{
			bool IsWall(Vector2Int direction)
			{
				// A neighbour counts when its decoration value equals 6.
				return _mapManager.GetDecoration(_gameEntity.Position + direction) == 6;
			}
			var top = IsWall(Vector2Int.up);
			var bottom = IsWall(Vector2Int.down);

			// When both the tile above and the tile below match, the gate is turned 90 degrees and
			// flagged; the flag makes Open read x instead of y.
			if (top && bottom)
			{
				_rotationTransform.localRotation = Quaternion.Euler(0f, 90f, 0f);
				_isRotated = true;
			}
			else
			{
				_rotationTransform.localRotation = Quaternion.identity;
				_isRotated = false;
			}
		}
		
		private void HandleCommanderStepped(StepPayload payload)
		{
			// The first commander onto the tile claims the gate. Any later step by that same
			// commander, wherever it goes, closes it. Steps by other commanders are ignored while
			// the gate is claimed.
			if (_currentBlockingCommanderId == -1 && payload.to == _gameEntity.Position)
			{
				_currentBlockingCommanderId = payload.id;
				Open(payload.from);
			}
			else if (payload.id == _currentBlockingCommanderId)
			{
				_currentBlockingCommanderId = -1;
				Close();
			}
		}
		
		private void Open(Vector2Int from)
		{
			var rotationDir = 1;
			if (!_isRotated)
			{
				// On an unrotated gate at y=5, a commander arriving from y=4 gives -1, so the east
				// door turns to +114 degrees and the west door to -114.
				rotationDir = from.y < _gameEntity.Position.y ? -1 : 1;
			}
			else
			{
				rotationDir = from.x < _gameEntity.Position.x ? -1 : 1;
			}

			_eastDoor.DOLocalRotate(new Vector3(0f, -114 * rotationDir, 0f), 0.6f)
				.SetEase(Ease.OutBack);
			
			_westDoor.DOLocalRotate(new Vector3(0f, 114 * rotationDir, 0f), 0.6f)
				.SetEase(Ease.OutBack);
		}

		private void Close()
		{
			_eastDoor.DOLocalRotate(new Vector3(0f, 0f, 0f), 1.5f)
				.SetEase(Ease.InOutSine);
			_westDoor.DOLocalRotate(new Vector3(0f, 0f, 0f), 1.5f)
				.SetEase(Ease.InOutSine);
		}

		private void OnDestroy()
		{
			if (_commanderMovementDetector != null)
			{
				_commanderMovementDetector.OnCommanderStepped -= HandleCommanderStepped;				
			}
		}
	}
}
