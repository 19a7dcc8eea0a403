namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Declares setting an interactable flag on a node, optionally animated.
    /// </summary>
    public interface IInteractableNode
    {
        void SetInteractable(bool isInteractable, bool animate);
    }
}
