/*
 * Pushes a faction index to every FactionUINode under this object and remembers the last index
 * pushed, so other code can read it back through GetFaction.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    [ExecuteInEditMode]
    public class FactionUIController : MonoBehaviour
    {
        [SerializeField] private bool _isDebug;

        /// <summary>
        /// Stays -1 until SetFaction is first called, so GetFaction returns -1 before then.
        /// </summary>
        private int _currentFaction = -1;

        [SerializeField, Range(0, 4)] private int _faction = 1;

        public void SetFaction(FactionTypes faction)
        {
            SetFaction((int)faction);
        }

        public void SetFaction(int faction)
        {
            _currentFaction = faction;

            // Passing true includes inactive children, so nodes that are currently hidden still
            // get the new faction.
            FactionUINode[] nodes = gameObject.GetComponentsInChildren<FactionUINode>(true);

            foreach (FactionUINode node in nodes)
            {
                node.SetFaction(_currentFaction);
            }
        }

        public int GetFaction()
        {
            return _currentFaction;
        }
    }
}
