/*
 * Declares registering, unregistering, pushing and popping of selection layers, plus a check for
 * whether a layer is on the stack.
 */
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
	public interface IUISelectionLayerStack
	{
		void Register(IUISelectionLayer layer);
		void Unregister(IUISelectionLayer layer);
		void Push(IUISelectionLayer layer);
		void Pop(IUISelectionLayer layer);
		bool IsLayerOnStack(IUISelectionLayer layer);
	}
}
