/*
 * Shows an army definition's name and, when the commander can be resolved, the commander's
 * localized name.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// The selected army's card: its name and commander.
    /// </summary>
    public class QuickPlaySelectedArmy : MonoBehaviour
    {
        [SerializeField] private UITextMesh _armyNameText;
        [SerializeField] private UITextMesh _commanderNameText;

        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private ILocalizationHandler _localizationHandler;

        public void SetArmy(BattleOnlyArmyDefinition armyDefinition, bool isPreview)
        {
            SetNewName(armyDefinition.ArmyName);
            // The commander is resolved through the wielder lookup, using the definition's
            // Commander value.
            var commander = _wielderLookup.Get(armyDefinition.Commander);
            // If the commander cannot be resolved, the name text is blank rather than left
            // unchanged.
            _commanderNameText.Text = commander == null ? string.Empty : _localizationHandler.GetText(commander.NameKey);
        }

        /// <summary>
        /// Can be called alone to rename the card without resolving the commander again.
        /// </summary>
        public void SetNewName(string armyName)
        {
            _armyNameText.Text = armyName;
        }
    }
}
