/*
 * Fills a skill row with the skill's localized name and its level as a number.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// One skill of the army's commander, by name and level.
    /// </summary>
    public class BattleOnlySkillEntry : MonoBehaviour
    {
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private UITextMesh _levelText;

        [Inject] private ILocalizationHandler _localizationHandler;

        public void SetSkill(SkillReference skill, IBattleOnlyCommanderDefinition commander)
        {
            // The name comes from the skill's own localization key, not from the commander.
            _nameText.Text = _localizationHandler.GetText(skill.GetLocalizationNameKey());
            _levelText.Text = skill.Level.ToString();
        }
    }
}
