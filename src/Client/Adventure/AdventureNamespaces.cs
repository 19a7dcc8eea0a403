// Adventure sub-namespaces that the client files import; nothing of theirs is used yet.
namespace SongsOfConquest.Client.Adventure.Battle.UI
{
}

namespace SongsOfConquest.Client.Adventure.CameraManagement
{
}

namespace SongsOfConquest.Client.Adventure.Internal
{
}

namespace SongsOfConquest.Client.Adventure.Maps
{
}
