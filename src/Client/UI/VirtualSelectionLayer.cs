/*
 * A selection layer with no UI of its own: RequiresSelectable is false unless a subclass overrides
 * it.
 */
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    public class VirtualSelectionLayer : IUISelectionLayer
    {
        public Selectable DefaultSelectable { get; set; }
        public bool Interactable { get; set; }

        public virtual bool RequiresSelectable => false;
    }
}
