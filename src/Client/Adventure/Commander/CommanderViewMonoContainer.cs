using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // How a neutral army's figures stand: the offset of each figure slot from the army's tile.
    public interface INeutralArmySettings
    {
        Vector3 GetSlotOffset(int slot);
    }

    // The figure of a commander or neutral army on the map.
    public class CommanderViewMonoContainer : MonoBehaviour
    {
        public class Pool : MonoMemoryPool<CommanderViewMonoContainer>
        {
            public static void ApplyNeutralArmySettings(GameObject figure, int slot, INeutralArmySettings settings)
            {
                figure.transform.localPosition = settings.GetSlotOffset(slot);
            }
        }
    }
}
