/*
 * Collects battle notices as plain strings in the order they are shown, and exposes them through
 * Shown. Text passed in already localized is stored as it is, while key-based calls look the text
 * up through the localization handler first. In every overload only the text reaches the list:
 * side, position, sound, font, troop node and delay do not affect what is recorded.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.HUD
{
    /// <summary>
    /// The battle's floating notices, newest last.
    /// </summary>
    public class BattleHUDNotificationManager : IBattleHUDNotificationManager
    {
        private readonly ILocalizationHandler _localizationHandler;
        /// <summary>
        /// Only ever grows; nothing here removes entries.
        /// </summary>
        private readonly List<string> _shown = new List<string>();

        public BattleHUDNotificationManager(ILocalizationHandler localizationHandler)
        {
            _localizationHandler = localizationHandler;
        }

        public IReadOnlyList<string> Shown => _shown;

        public void Show(bool isAttacker, string localizedText)
        {
            _shown.Add(localizedText);
        }

        public void Show(string localizedText, Vector2Int position)
        {
            _shown.Add(localizedText);
        }

        public void ShowLarge(string localizedText, string soundKey = null, FontType fontType = FontType.Default)
        {
            _shown.Add(localizedText);
        }

        public void ShowSimple(string textKey, Vector3 screenPosition, string soundKey = null)
        {
            _shown.Add(_localizationHandler.GetText(textKey));
        }

        public void ShowAtTroop(int id, AbstractSpecialEffectBehaviour.CharacterEffectNode node, string localizationKey, float delay = 0f)
        {
            _shown.Add(_localizationHandler.GetText(localizationKey));
        }
    }
}
