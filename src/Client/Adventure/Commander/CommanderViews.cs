using System.Collections.Generic;

namespace SongsOfConquest.Client.Adventure.Commander
{
    public class CommanderViews : ICommanderViewManager
    {
        private readonly Dictionary<int, ICommanderViewLookup> _views = new Dictionary<int, ICommanderViewLookup>();

        public int MovingCommanderId { get; private set; } = -1;

        public bool HasView(int commanderId)
        {
            return _views.ContainsKey(commanderId);
        }

        public ICommanderViewLookup GetViewLookup(int commanderId)
        {
            return _views.TryGetValue(commanderId, out ICommanderViewLookup view) ? view : null;
        }
    }
}
