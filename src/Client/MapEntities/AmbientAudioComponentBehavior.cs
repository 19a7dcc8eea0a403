/*
 * Posts the map entity's ambient audio event while this object is enabled and stops it when
 * disabled. It restarts the sound when the entity's audio key changes. _isPlaying keeps each post
 * paired with exactly one stop, so repeated enable or disable calls have no extra effect.
 */
using Fennelia.Sound;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
	public class AmbientAudioComponentBehavior : MonoBehaviour
	{
		private IEventController _eventController;
		
		[Inject(Optional = true)] protected IMapEntity _mapEntity;

		private IAmbientAudioComponent _ambientAudioComponent;
		private bool _isPlaying;
		[Inject]
		public void Initialize()
		{
			if (_mapEntity != null)
			{
				_ambientAudioComponent = _mapEntity.GetComponent<IAmbientAudioComponent>();
				_ambientAudioComponent.OnAudioKeyChanged += HandleEntityChanged;
			}

			// Calling the handler here lets an already enabled object pick up the key once it is
			// known.
			HandleEntityChanged();
		}

		private void OnDestroy()
		{
			if (_ambientAudioComponent != null)
			{
				_ambientAudioComponent.OnAudioKeyChanged -= HandleEntityChanged;
				_ambientAudioComponent = null;
			}
		}

		private void HandleEntityChanged()
		{
			// With nothing playing on an inactive object there is nothing to restart; otherwise
			// the stop-then-start posts the current key.
			if (!_isPlaying && !gameObject.activeSelf)
			{
				return;
			}

			OnDisable();
			OnEnable();
		}
		
		private void OnEnable()
		{
			if (_isPlaying)
			{
				return;
			}
			
			// A missing component or null key posts nothing and leaves _isPlaying false.
			if (_ambientAudioComponent?.AudioKey == null)
			{
				return;
			}
			
			_eventController = SoundManager.Instance.PostEvent(_ambientAudioComponent.AudioKey, gameObject);
			_isPlaying = true;
		}

		private void OnDisable()
		{
			if (!_isPlaying)
			{
				return;
			}

			_eventController?.Stop();
			_eventController = null;
			_isPlaying = false;
		}
	}
}
