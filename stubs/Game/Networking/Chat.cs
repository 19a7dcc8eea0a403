// Stand-in for the game's in-game chat on the client: raises its opening when asked to open.
using System;

namespace SongsOfConquest.Common.Chat
{
    public interface IClientChatSystem
    {
        event Action OnChatOpened;
    }

    public class ClientChatSystem : IClientChatSystem
    {
        public event Action OnChatOpened;

        public void Open()
        {
            OnChatOpened?.Invoke();
        }
    }
}
