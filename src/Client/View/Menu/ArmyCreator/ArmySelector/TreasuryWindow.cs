/*
 * Shows the gold left in the treasury and updates it whenever the army changes. A negative balance
 * is drawn in red and the warning transform is shown. Initialize must run before updates arrive,
 * and Dispose detaches the handler.
 */
using SongsOfConquest.Client.Menu.ArmyCreator;
using SongsOfConquest.Client.UI;
using System;
using SongsOfConquest.Common.Army;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class TreasuryWindow : IInitializable, IDisposable
	{
		public class Settings
		{
			public IUITextMesh TreasureText;
			public IUITransform WarningTransform;
		}

		private Settings _settings;
		private ITreasury _treasury;
		private ArmyReferenceBuilder _armyReferenceBuilder;

		[Inject]
		public TreasuryWindow(
			Settings settings,
			ITreasury treasury,
			ArmyReferenceBuilder armyReferenceBuilder
			)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			if (treasury == null)
			{
				throw new ArgumentNullException(nameof(treasury));
			}
			if (armyReferenceBuilder == null)
			{
				throw new ArgumentNullException(nameof(armyReferenceBuilder));
			}

			_settings = settings;
			_treasury = treasury;
			_armyReferenceBuilder = armyReferenceBuilder;
		}

		public void Initialize()
		{
			_armyReferenceBuilder.OnChanged += Refresh;
			// Draws once immediately, because OnChanged only fires on later edits.
			Refresh();
		}

		private void Refresh()
		{
			var amount = _treasury.GetCurrentAmountLeft();
			var color = amount >= 0 ? "#ffffff" : "#ff0000";
			// The "n0" format adds group separators and no decimals, so -1500 shows as "-1,500" in
			// an English culture.
			_settings.TreasureText.Text = $"<color={color}>" + string.Format("{0:n0}", amount) + "</color>";
			_settings.WarningTransform.Active = amount < 0;
		}

		public void Dispose()
		{
			_armyReferenceBuilder.OnChanged -= Refresh;
		}
	}
}
