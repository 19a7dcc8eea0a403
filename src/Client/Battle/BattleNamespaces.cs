// Battle sub-namespaces that the client files import; nothing of theirs is used yet.
namespace SongsOfConquest.Client.Battle.Actions
{
}

namespace SongsOfConquest.Client.Battle.Actions.Providers
{
}

namespace SongsOfConquest.Client.Battle.Animations
{
}

namespace SongsOfConquest.Client.Battle.AreaOfEffect
{
}

namespace SongsOfConquest.Client.Battle.Command
{
}

namespace SongsOfConquest.Client.Battle.Effect
{
}

namespace SongsOfConquest.Client.Battle.Shard
{
}
