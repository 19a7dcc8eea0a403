// Stand-in for the async library's query namespace: the game imports it but calls none of its operators, so it stays empty.
namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
    }
}
