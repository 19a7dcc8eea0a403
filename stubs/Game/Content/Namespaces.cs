// Stand-in for the game's remaining content namespaces: the client imports them, but uses nothing from them that is written here.
namespace SongsOfConquest.Adventure.Map
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Adventure.Bacterias
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Adventure.Map
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.AudioListenerPositioner
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Bag.Spells
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Bilge.Ingots.Transfering.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Cartography
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Commands.Requests.Grenerage
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Constants
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.DataTypes
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Debugging
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Effect
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Entities.Battle
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Entities.Buildings
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Entities.Components
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Events.Envoys
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Faction
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Factions
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Feats
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Game
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Generation.Map
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Global
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.IO.Art
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Level
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Levels
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Magic
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Map.Cache
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Menu
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Missions
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Mod.Modifications.Cards
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.NetCommands.Commands.LevelCommands
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.PerkPhases
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Registries
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Ruleset
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Serialization
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Statistics
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Stats
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Tactician
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Troop
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Troops.ReadOnlyData
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Units
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.World.Seal.Direisen
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.DTO
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Data.Levels
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.LevelEditor
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Progression
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Utilities.SceneManagement
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Utility.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
