/*
 * Holds the injected settings and button factory for an effect playground list, and exposes a
 * callback that receives a BattleSpecialEffectType. The constructor rejects either dependency
 * being null before storing both and reading the asset finder.
 */
using SongsOfConquest.Client.UI;
using System;
using UnityEngine;

namespace SongsOfConquest.Tools.Effects
{
	public class EffectPlaygroundList : IEffectPlaygroundList
	{
		public class Settings
		{
			public virtual IUITransform ButtonContainer { get; set; }
			public virtual IAssetFinder AssetFinder { get; set; }
		}

		/// <summary>
		/// PlayEffect raises this with the effect type it was given.
		/// </summary>
		public Action<BattleSpecialEffectType> OnEffectClicked { get; set; }

		private Settings _settings;
		private UIButtonFactory _buttonFactory;

		public EffectPlaygroundList(Settings settings, UIButtonFactory buttonFactory)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			if (buttonFactory == null)
			{
				throw new ArgumentNullException(nameof(buttonFactory));
			}

			_settings = settings;
			_buttonFactory = buttonFactory;

			// This runs last so that _settings is already assigned when the asset finder is read.
			CreateButtons();
		}

		private void CreateButtons()
		{
			var objects = _settings.AssetFinder.GetAll();
			foreach (var o in objects)
			{
			}
		}

		private void PlayEffect(BattleSpecialEffectType battleSpecialEffect)
		{
			OnEffectClicked.SafeInvoke(battleSpecialEffect);
		}
	}
}
