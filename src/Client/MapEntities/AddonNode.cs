/*
 * Turns all direct children of an addon node on or off together, depending on whether the passed
 * check accepts this node's addon flags. When asked to animate and an effects manager is injected,
 * each changing child plays a show or hide effect and takes its final active state when the effect
 * completes.
 */
using System;
using SongsOfConquest.Addons;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
	public class AddonNode : MonoBehaviour, IAddonNode
	{
		[SerializeField] [EnumFlag] private Addon _flags;
		[SerializeField] private AdventureSpecialEffectType _showEffect = AdventureSpecialEffectType.UpdateAddonAppear;
		[SerializeField] private AdventureSpecialEffectType _hideEffect = AdventureSpecialEffectType.UpdateAddonDisappear;
		[Inject] private ISpecialEffectsManager _effectsManager;
		
		public void UpdateAddon(Func<Addon, bool> checkFunction, bool shouldAnimate)
		{
			var visible = checkFunction(_flags);
			SetVisible(visible, shouldAnimate);
		}

		private void SetVisible(bool visible, bool shouldAnimate)
		{
			for (var i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i);
				// Children already in the wanted state are skipped, so effects play only on real
				// changes.
				if (child.gameObject.activeSelf == visible)
				{
					continue;
				}
				if (!shouldAnimate || _effectsManager == null)
				{
					child.gameObject.SetActive(visible);
					continue;
				}
				// The child is activated before the effect, so a hide effect has a visible object
				// to play on. Its final state is set only in the completion callback.
				child.gameObject.SetActive(true);
				var target = new WorldTransformSpecialEffectTarget(TryAddUnityTransform(child));
				var effectType = visible ? _showEffect : _hideEffect;
				_effectsManager.Apply((ushort)effectType, target).Wait(() =>
				{
					child.gameObject.SetActive(visible);
				});
			}
		}

		/// <summary>
		/// An existing UnityTransform is reused, so repeated animations on a child do not add more
		/// components.
		/// </summary>
		private static UnityTransform TryAddUnityTransform(Component child)
		{
			var transform = child.gameObject.GetComponent<UnityTransform>();
			if (transform == null)
			{
				transform = child.gameObject.AddComponent<UnityTransform>();
			}

			return transform;
		}
	}
}
