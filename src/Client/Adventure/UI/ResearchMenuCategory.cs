/*
 * Fills one research category panel: sets the category icon and localized name, then takes a stack
 * button from the shared pool for each allowed stack. Each button is configured with the map
 * entity and the category's buy sound, then moved under the buttons container. The first button's
 * selectable is handed back through the out parameter so the caller can focus it.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ResearchMenuCategory : MonoBehaviour
    {
        [Inject] private ILocalizationHandler _localization;

        [SerializeField] private UIImage _iconImage;
        [SerializeField] private UITextMesh _name;

        [SerializeField] private UITransform _buttonsContainer;


        public void SetCategory(ResearchCategory category, IEnumerable<ResearchStack> allowedStacks, int mapEntityId,
            SimplePool<ResearchMenuStackButton> buttonPool, out Selectable firstSelectable)
        {
            _iconImage.Sprite = category.Icon;
            _name.Text = _localization.GetText(category.LocalizationKey);
            // Assigned up front so the out parameter stays null when allowedStacks is empty.
            firstSelectable = null;

            foreach (var stack in allowedStacks)
            {
                var button = buttonPool.Take();
                button.SetResearch(stack, mapEntityId, category.buySoundKey);
                button.transform.SetParent(_buttonsContainer.transform);

                // Only the first stack's button is recorded, so focus lands on the top entry of
                // the category.
                if (firstSelectable == null)
                {
                    firstSelectable = button.Button.GetSelectable();
                }
            }
        }
    }
}
