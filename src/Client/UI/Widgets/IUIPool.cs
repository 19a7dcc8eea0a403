using Zenject;

namespace SongsOfConquest.Client.UI
{
    public interface IUIPool<T> : IMemoryPool<T>
    {
        // Returns every item currently handed out to the pool.
        void DespawnAll();
    }
}
