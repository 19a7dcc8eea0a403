using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // The name labels over the battlefield's troops. Labels of the objects
    // registered with it are shown while info mode is on; force-created nodes only then.
    public class BattleNameViewer : AbstractNameViewer
    {
        private readonly Dictionary<int, (string Name, Transform Node, Color Color, bool ForceCreated)> _entries =
            new Dictionary<int, (string Name, Transform Node, Color Color, bool ForceCreated)>();

        public BattleNameViewer(Canvas canvas, IUIPool<INameView> pool) : base(canvas, pool, false)
        {
        }

        public bool InfoMode => ForceCreateNameNodes;

        public void Register(int id, string localizedName, Transform viewNode, Color color, bool wasForceCreated)
        {
            _entries[id] = (localizedName, viewNode, color, wasForceCreated);
            SpawnName(id, localizedName, viewNode, wasForceCreated, color);
        }

        public void Unregister(int id)
        {
            _entries.Remove(id);
            DespawnName(id);
        }

        public void SetInfoModeOn()
        {
            ToggleForceCreateNames(true);
        }

        public void SetInfoModeOff()
        {
            ToggleForceCreateNames(false);
        }

        protected override void SpawnAll()
        {
            foreach (KeyValuePair<int, (string Name, Transform Node, Color Color, bool ForceCreated)> entry in _entries)
            {
                SpawnName(entry.Key, entry.Value.Name, entry.Value.Node, entry.Value.ForceCreated, entry.Value.Color);
            }
        }
    }
}
