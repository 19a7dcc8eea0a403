// Stand-in for the game toolkit's popup answer: whether the player confirmed, and the text that came with it.
namespace Fennelia.Utilities
{
    public class AsyncResponse
    {
        public AsyncResponse(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
