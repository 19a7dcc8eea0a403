/*
 * Fills a codex page for one skill definition. The header and description text come from
 * localization keys derived from the definition's id, and the icon sprite comes straight from the
 * definition.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Skills
{
    /// <summary>
    /// Page of one skill: its name, icon and description.
    /// </summary>
    public class SkillCodexContent : CodexContentPage
    {
        [SerializeField] private UIImage _icon;

        public void SetDefinition(ISkillDefinition definition)
        {
            ClearSections();

            // The id is cast to SkillTypes to build the reference, and both text keys come from
            // that reference rather than from the definition itself.
            var reference = new SkillReference((SkillTypes)definition.Id);
            _header.Text = _localizationHandler.GetText(SkillReferenceUtility.GetLocalizationNameKey(reference));
            _description.Text = _localizationHandler.GetText(SkillReferenceUtility.GetLocalizationDescriptionKey(reference));
            _icon.Sprite = definition.Icon;
        }
    }
}
