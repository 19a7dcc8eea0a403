/*
 * Declares one method that sends a command request and returns an Async.
 */
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Utilities;

namespace SongsOfConquest.Client
{
    public interface IResponseExecutionWaiter {
        Async SendAndAwait(ICommandRequest request);
    }
}
