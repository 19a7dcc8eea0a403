/*
 * Shows claimed status by playing one of two configurable clips on the ISpriteAnimator found on
 * this object in Awake.
 */
using SongsOfConquest.Client.View.Animation;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
	[RequireComponent(typeof(ISpriteAnimator))]
	public class ClaimedAnimationNode : MonoBehaviour, IClaimedNode
	{
		[SerializeField] private string _unclaimedClipName = "Off";
		[SerializeField] private string _claimedClipName = "On";

		private ISpriteAnimator _spriteAnimator;

		private void Awake()
		{
			_spriteAnimator = GetComponent<ISpriteAnimator>();
		}

		public void SetIsClaimed(bool isClaimed, bool animate)
		{
			// The null check makes this do nothing when no animator was found; the animate flag
			// does not change which clip plays.
			_spriteAnimator?.Play(isClaimed ? _claimedClipName : _unclaimedClipName);
		}
	}
}
