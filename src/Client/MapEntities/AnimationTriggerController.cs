/*
 * Relays named events from one sprite animator into playing a clip on another, for each configured
 * entry.
 */
using System;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
	public class AnimationTriggerController : MonoBehaviour
	{
		[SerializeField]
		private AnimationEntry[] _entries;

		private IClaimableComponent _claimableComponent;
		
		private void Start()
		{
			foreach (var entry in _entries)
			{
				// Each lambda captures its own entry, so a handler compares against its entry's
				// trigger name only.
				entry.TriggerAnimator.OnEventTrigger += triggerName =>
				{
					if (triggerName == entry.TriggerName)
					{
						entry.PlayAnimator.Play(entry.ClipName);
					}
				};
			}
		}

		private void OnDestroy()
		{
			foreach (var entry in _entries)
			{
				// Assigning null clears every handler on that animator's event, not only the ones
				// added in Start.
				entry.TriggerAnimator.OnEventTrigger = null;
			}
		}
		
		[Serializable]
		private class AnimationEntry
		{
			public SpriteAnimator TriggerAnimator;
			public SpriteAnimator PlayAnimator;
			public string TriggerName;
			public string ClipName;
		}
	}
}
