using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // The name labels over the battlefield's troops; no label is registered with it yet, so it spawns none.
    public class BattleNameViewer : AbstractNameViewer
    {
        public BattleNameViewer(Canvas canvas, IUIPool<INameView> pool) : base(canvas, pool, false)
        {
        }

        protected override void SpawnAll()
        {
        }
    }
}
