using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class DefendMenuStoredWielder : MonoBehaviour
    {
        [SerializeField]
        private CommanderHUDPortrait _portrait;
        [SerializeField]
        private TroopHUD _troopHUD;

        private ICommanderState _visibleCommander;
        private IFactionLookup _factionLookup;

        /// <summary>
        /// Activates the panel before filling it; the troop view is keyed by the commander's Id as
        /// a commander-owned troop parent.
        /// </summary>
        public void Show(ICommanderState commanderState)
        {
            gameObject.SetActive(true);

            _visibleCommander = commanderState;

            _portrait.SetCommander(_visibleCommander);
            _troopHUD.SetOwner(_visibleCommander.Id, TroopParentType.Commander, false);
        }

        /// <summary>
        /// Only deactivates the panel; the last commander stays referenced until the next Show.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
