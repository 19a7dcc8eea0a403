/*
 * Adds NPCs to the manager when a level is set: each type listed in that level's entry is added
 * once.
 */
using SongsOfConquest.Client.MapEntities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.NPC
{
    public class NPCLevelNode : MonoBehaviour, ILevelNode
    {
        [System.Serializable]
        public struct LevelEntry
        {
            public NPCTypes[] types;
        }

        [Inject]
        private INPCManager _manager;
        
        [SerializeField]
        private LevelEntry[] _levelEntries;

        /// <summary>
        /// Levels are 1-based, so level 1 uses entry 0. Out-of-range levels are clamped: level 5
        /// with three entries uses entry 2, and level 0 uses entry 0. oldLevel is never read. An
        /// inactive object or an empty entry list logs a warning and skips.
        /// </summary>
        public void SetLevel(int oldLevel, int newLevel)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning(
                    $"{nameof(NPCLevelNode)} Was instructed to {nameof(SetLevel)} to {newLevel}, but game object is inactive. Will skip");
                return;
            }

            if (_levelEntries.Length == 0)
            {
                Debug.LogWarning(
                    $"{nameof(NPCLevelNode)} Was instructed to {nameof(SetLevel)} to {newLevel}, but {nameof(_levelEntries)} is empty. Will skip");
                return;
            }

            int index = newLevel - 1;
            if (index < 0 || index >= _levelEntries.Length)
            {
                Debug.LogWarning(
                    $"{nameof(NPCLevelNode)} Was instructed to {nameof(SetLevel)} to {newLevel}, but level {newLevel} is not defined. Value will be clamped to {index + 1}");
                index = Mathf.Clamp(index, 0, _levelEntries.Length - 1);
            }

            var entry = _levelEntries[index];
            foreach (var type in entry.types)
            {
                // When no manager is injected, nothing is added.
                _manager?.Add(type, 1);
            }
        }
    }
}
