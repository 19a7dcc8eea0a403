using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using UnityEngine;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// The battlegrounds army editor: keeps the army being edited and takes the troops and name
    /// that its container and save popup hand back.
    /// </summary>
    public class ArmyCreatorMenu : MonoBehaviour
    {
        [SerializeField] private ArmyCreatorArmyContainer _armyContainer;

        public BattleOnlyArmyDefinition CurrentArmyDefinition { get; private set; } = new BattleOnlyArmyDefinition();

        private void Awake()
        {
            _armyContainer.OnTroopsUpdated += HandleTroopsUpdated;
        }

        private void OnDestroy()
        {
            _armyContainer.OnTroopsUpdated -= HandleTroopsUpdated;
        }

        public void Open(BattleOnlyArmyDefinition armyDefinition)
        {
            CurrentArmyDefinition = armyDefinition;
            _armyContainer.SetupArmy(armyDefinition);
        }

        public void UpdateNameToCurrentArmyDefinition(string armyName)
        {
            CurrentArmyDefinition.ArmyName = armyName;
        }

        private void HandleTroopsUpdated(List<TroopReference> troops)
        {
            CurrentArmyDefinition.Troops = troops;
        }
    }
}
