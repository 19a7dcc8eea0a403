// Stand-in for the engine's Resources: there are no bundled assets, so loads find nothing.
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
