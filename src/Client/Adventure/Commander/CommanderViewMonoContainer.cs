using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // How a neutral army's figures stand on the map.
    public interface INeutralArmySettings
    {
    }

    // The figure of a commander or neutral army on the map.
    public class CommanderViewMonoContainer : MonoBehaviour
    {
        public class Pool : MonoMemoryPool<CommanderViewMonoContainer>
        {
            public static void ApplyNeutralArmySettings(GameObject figure, int slot, INeutralArmySettings settings)
            {
            }
        }
    }
}
