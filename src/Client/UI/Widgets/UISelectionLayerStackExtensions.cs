namespace SongsOfConquest.Client.UI
{
    public static class UISelectionLayerStackExtensions
    {
        // Pops the layer only when it is on the stack; returns whether it was.
        public static bool TryPop(this IUISelectionLayerStack stack, IUISelectionLayer layer)
        {
            if (!stack.IsLayerOnStack(layer))
            {
                return false;
            }
            stack.Pop(layer);
            return true;
        }
    }
}
