/*
 * Shows the defenders of a map entity and passes gamepad troop-management requests upward. Show
 * always fills the troops panel, and it shows the wielder panel only for entities with commander
 * storage. Either child's OnShowGamepadTroopManagement event is raised again through this panel's
 * own event.
 */
using System;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class DefencePanel : MonoBehaviour
    {
        [SerializeField] private DefencePanelTroops _defencePanelTroops;
        [SerializeField] private DefencePanelWielder _defencePanelWielder;

        public Action OnShowGamepadTroopManagement;

        /// <summary>
        /// Subscribing in Awake and removing in OnDestroy keeps the relay working while the object
        /// is disabled.
        /// </summary>
        private void Awake()
        {
            _defencePanelTroops.OnShowGamepadTroopManagement += HandleOnShowGamepadTroopManagement;
            _defencePanelWielder.OnShowGamepadTroopManagement += HandleOnShowGamepadTroopManagement;
        }

        private void OnDestroy()
        {
            _defencePanelTroops.OnShowGamepadTroopManagement -= HandleOnShowGamepadTroopManagement;
            _defencePanelWielder.OnShowGamepadTroopManagement -= HandleOnShowGamepadTroopManagement;
        }

        public void Show(IMapEntity mapEntity)
        {
            _defencePanelTroops.Show(mapEntity);

            // Entities without commander storage get the wielder panel deactivated instead.
            if (mapEntity.HasComponent<ICommanderStorageComponent>())
            {
                _defencePanelWielder.Show(mapEntity, TroopParentType.Commander);
            }
            else
            {
                _defencePanelWielder.gameObject.SetActive(false);
            }
        }
        
        private void HandleOnShowGamepadTroopManagement()
        {
            OnShowGamepadTroopManagement?.Invoke();
        }
    }
}
