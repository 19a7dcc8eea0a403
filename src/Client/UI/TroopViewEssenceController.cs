/*
 * Shows a row of essence orbs for a troop by taking orb images from the shared pool and placing
 * them under this object. The first Add or AddAll destroys any children the object already had.
 * After that, orbs are tracked in a list so that Clear, also run on destroy, can give them all
 * back to the pool. Callers either add counts for single types or replace the whole row from a
 * dictionary or list.
 */
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class TroopViewEssenceController : MonoBehaviour
    {
        [SerializeField]
        private bool _showTooltip = false;

        [Inject]
        private IEssenceOrbPool _essenceOrbPool;

        private List<UIImage> _essenceEntries = new List<UIImage>();

        private bool _isInitialized = false;

        private void Initialize()
        {
            // Runs once, before any pooled orb is added, so it removes only children that were
            // there before and none of the orbs.
            foreach (Transform child in transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            _isInitialized = true;
        }

        public void Clear()
        {
            foreach (var essenceObj in _essenceEntries)
            {
                // Each tracked orb goes back to the pool; the pool ignores orbs it does not count
                // as active.
                _essenceOrbPool.Recycle(essenceObj);
            }

            _essenceEntries.Clear();
        }

        private void OnDestroy()
        {
            Clear();
        }

        public void Add(EssenceType type, int amount)
        {
            if (!_isInitialized)
                Initialize();

            // One orb per unit of amount, so an amount of 3 adds three icons; zero or negative
            // amounts add nothing.
            for (var i = 0; i < amount; i++)
            {
                var essenceObj = _essenceOrbPool.Take(transform, type, _showTooltip);
                // Each orb is made active here, in addition to the pool's own activation.
                essenceObj.Active = true;
                _essenceEntries.Add(essenceObj);
            }
        }

        public void AddAll(Dictionary<EssenceType, int> essenceDic)
        {
            if (!_isInitialized)
                Initialize();

            // The dictionary form always replaces the current row.
            Clear();

            // Types are added in a fixed order (Fire, Water, Wind, Shadow, Earth) whatever the
            // dictionary's order, and keys other than these five are ignored.
            if (essenceDic.ContainsKey(EssenceType.Fire))
            {
                Add(EssenceType.Fire, essenceDic[EssenceType.Fire]);
            }
            if (essenceDic.ContainsKey(EssenceType.Water))
            {
                Add(EssenceType.Water, essenceDic[EssenceType.Water]);
            }
            if (essenceDic.ContainsKey(EssenceType.Wind))
            {
                Add(EssenceType.Wind, essenceDic[EssenceType.Wind]);
            }
            if (essenceDic.ContainsKey(EssenceType.Shadow))
            {
                Add(EssenceType.Shadow, essenceDic[EssenceType.Shadow]);
            }
            if (essenceDic.ContainsKey(EssenceType.Earth))
            {
                Add(EssenceType.Earth, essenceDic[EssenceType.Earth]);
            }
        }

        public void AddAll(List<(EssenceType, int)> allEssences, bool clearFirst = false)
        {
            if (!_isInitialized)
                Initialize();

            // The list form appends to the existing row unless clearFirst is set, and keeps the
            // list's order, including repeated types.
            if (clearFirst)
            {
                Clear();
            }

            foreach (var essence in allEssences)
            {
                Add(essence.Item1, essence.Item2);
            }
        }
    }
}
