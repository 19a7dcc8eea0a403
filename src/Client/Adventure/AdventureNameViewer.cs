using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // The name labels over the adventure map's commanders and buildings; no label is registered with it yet, so it spawns none.
    public class AdventureNameViewer : AbstractNameViewer
    {
        public AdventureNameViewer(Canvas canvas, IUIPool<INameView> pool) : base(canvas, pool, false)
        {
        }

        public void SetInfoModeOff()
        {
            ToggleForceCreateNames(false);
        }

        protected override void SpawnAll()
        {
        }
    }
}
