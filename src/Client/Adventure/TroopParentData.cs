using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Adventure
{
    // Names a holder of troops: a commander, a map entity...
    public struct TroopParentData
    {
        public TroopParentData(TroopParentType parentType, int parentId)
        {
            ParentType = parentType;
            ParentId = parentId;
        }

        public TroopParentType ParentType { get; }
        public int ParentId { get; }
    }
}
