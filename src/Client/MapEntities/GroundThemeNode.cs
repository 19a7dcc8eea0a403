/*
 * Each node stays active only while the applied faction is in its configured list; an empty list
 * keeps it hidden.
 */
using System.Linq;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
    public class GroundThemeNode : MonoBehaviour, IGroundThemeNode
    {
        [SerializeField] private FactionTypes[] _factions;

        public void SetFaction(FactionTypes faction)
        {
            gameObject.SetActive(_factions.Contains(faction));
        }
    }
}
