/*
 * Describes a selection layer: its default selectable, whether it needs one, and whether it is
 * interactable.
 */
namespace SongsOfConquest.Client.UI
{
	public interface IUISelectionLayer
	{
		UnityEngine.UI.Selectable DefaultSelectable { get; }
		bool RequiresSelectable { get; }
		bool Interactable { get; set; }
	}
}
