// Stand-in for the engine's scene manager: scenes own root objects; loading creates a scene and lets the host build it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        public readonly List<Transform> Roots = new List<Transform>();
        public int Handle;
        public string Name;
        public int BuildIndex;
        public bool IsLoaded;
        public bool IsAssetStore;
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int handleValue;

        internal Scene(int handle)
        {
            handleValue = handle;
        }

        public int handle => handleValue;

        private SceneData Data => SceneManager.DataOf(handleValue);

        public string name => Data?.Name;

        public int buildIndex => Data?.BuildIndex ?? -1;

        public bool isLoaded => Data?.IsLoaded ?? false;

        public int rootCount => Data?.Roots.Count ?? 0;

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            return Data == null ? new GameObject[0] : Data.Roots.Select(root => root.gameObject).ToArray();
        }

        public bool Equals(Scene other)
        {
            return handleValue == other.handleValue;
        }

        public override bool Equals(object other)
        {
            return other is Scene scene && Equals(scene);
        }

        public override int GetHashCode()
        {
            return handleValue;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handleValue == b.handleValue;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handleValue != b.handleValue;
        }
    }

    public static class SceneManager
    {
        private sealed class SceneOperation : AsyncOperation
        {
            public string Name;
            public LoadSceneMode Mode;
            public SceneData Unload;
        }

        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly Dictionary<string, int> buildIndices = new Dictionary<string, int>();
        private static readonly List<SceneOperation> pending = new List<SceneOperation>();
        private static SceneData active;
        private static SceneData beingSetUp;
        private static SceneData dontDestroyOnLoad;
        private static SceneData assetStore;
        private static int nextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static event Action<Scene, Scene> activeSceneChanged;

        // Host hook: runs right after a scene is created and made current, before sceneLoaded; build its root objects here.
        public static Action<Scene, LoadSceneMode> SceneSetup;

        public static int sceneCount
        {
            get
            {
                SceneData ensureDefault = Active;
                return loaded.Count;
            }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Active.Handle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = DataOf(scene.handle);
            if (data == null || !loaded.Contains(data))
            {
                return false;
            }
            Scene previous = new Scene(active?.Handle ?? 0);
            active = data;
            if (previous != scene)
            {
                Raise(() => activeSceneChanged?.Invoke(previous, scene));
            }
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            SceneData data = loaded.FirstOrDefault(scene => scene.Name == name);
            return new Scene(data?.Handle ?? 0);
        }

        public static Scene GetSceneAt(int index)
        {
            SceneData ensureDefault = Active;
            return new Scene(loaded[index].Handle);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The stub loads the scene at once, before this call returns, unlike Unity, where
            // LoadScene finishes only in the next frame.
            Load(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Load(NameOf(sceneBuildIndex), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneOperation operation = new SceneOperation { Name = sceneName, Mode = mode };
            pending.Add(operation);
            return operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = DataOf(scene.handle);
            if (data == null || !loaded.Contains(data))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (loaded.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + data.Name + " is not supported.");
                return null;
            }
            SceneOperation operation = new SceneOperation { Unload = data };
            pending.Add(operation);
            return operation;
        }

        // Runs the asynchronous loads and unloads requested before this frame.
        internal static void ProcessPendingOperations()
        {
            foreach (SceneOperation operation in pending.ToArray())
            {
                if (operation.Unload == null && !operation.allowSceneActivation)
                {
                    operation.SetProgress(0.9f);
                    continue;
                }
                pending.Remove(operation);
                if (operation.Unload != null)
                {
                    Unload(operation.Unload);
                }
                else
                {
                    Load(operation.Name, operation.Mode);
                }
                operation.Complete();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loadedScene in loaded.ToArray())
                {
                    Unload(loadedScene);
                }
            }
            // A name that is not yet known is accepted and gets the next build index in order of
            // first load, unlike Unity, which loads only scenes listed in the build settings and
            // logs an error for any other.
            if (!buildIndices.TryGetValue(name, out int buildIndex))
            {
                buildIndex = buildIndices.Count;
                buildIndices[name] = buildIndex;
            }
            SceneData data = new SceneData { Handle = ++nextHandle, Name = name, BuildIndex = buildIndex, IsLoaded = true };
            loaded.Add(data);
            Scene scene = new Scene(data.Handle);
            if (mode == LoadSceneMode.Single || active == null)
            {
                SetActiveScene(scene);
            }
            SceneData previous = beingSetUp;
            beingSetUp = data;
            try
            {
                Raise(() => SceneSetup?.Invoke(scene, mode));
            }
            finally
            {
                beingSetUp = previous;
            }
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        private static void Unload(SceneData data)
        {
            foreach (Transform root in data.Roots.ToArray())
            {
                Object.DestroyImmediate(root.gameObject);
            }
            data.IsLoaded = false;
            loaded.Remove(data);
            if (active == data)
            {
                active = loaded.FirstOrDefault();
            }
            Raise(() => sceneUnloaded?.Invoke(new Scene(data.Handle)));
        }

        private static string NameOf(int buildIndex)
        {
            foreach (KeyValuePair<string, int> entry in buildIndices)
            {
                if (entry.Value == buildIndex)
                {
                    return entry.Key;
                }
            }
            throw new ArgumentException("Scene with build index " + buildIndex + " is not known.");
        }

        private static void Raise(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        // Before any load there is one empty untitled scene, as when the engine starts.
        private static SceneData Active
        {
            get
            {
                if (active == null)
                {
                    active = new SceneData { Handle = ++nextHandle, Name = "Untitled", BuildIndex = -1, IsLoaded = true };
                    loaded.Add(active);
                }
                return active;
            }
        }

        internal static SceneData AssetStore => assetStore ??= new SceneData { Handle = 0, Name = "", BuildIndex = -1, IsAssetStore = true };

        internal static SceneData DataOf(int handle)
        {
            if (handle == 0)
            {
                return null;
            }
            if (dontDestroyOnLoad != null && dontDestroyOnLoad.Handle == handle)
            {
                return dontDestroyOnLoad;
            }
            return loaded.FirstOrDefault(scene => scene.Handle == handle);
        }

        internal static SceneData DataOf(GameObject gameObject)
        {
            return gameObject.transform.root.gameObject.rootScene;
        }

        internal static Scene SceneOf(GameObject gameObject)
        {
            SceneData data = DataOf(gameObject);
            return new Scene(data == null || data.IsAssetStore ? 0 : data.Handle);
        }

        internal static List<Transform> RootTransformsOf(GameObject gameObject)
        {
            return DataOf(gameObject)?.Roots ?? new List<Transform>();
        }

        internal static void AddRoot(GameObject gameObject, SceneData scene = null)
        {
            SceneData target = scene ?? beingSetUp ?? Active;
            gameObject.rootScene = target;
            target.Roots.Add(gameObject.transform);
        }

        internal static void RemoveRoot(GameObject gameObject)
        {
            gameObject.rootScene?.Roots.Remove(gameObject.transform);
            gameObject.rootScene = null;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject gameObject)
        {
            dontDestroyOnLoad ??= new SceneData { Handle = ++nextHandle, Name = "DontDestroyOnLoad", BuildIndex = -1, IsLoaded = true };
            RemoveRoot(gameObject);
            AddRoot(gameObject, dontDestroyOnLoad);
        }

        // Roots of the loaded scenes in load order, then the DontDestroyOnLoad scene (and prefab-like assets if asked).
        internal static IEnumerable<GameObject> AllRootObjects(bool includeAssets = false)
        {
            IEnumerable<SceneData> scenes = loaded.ToArray();
            if (dontDestroyOnLoad != null)
            {
                scenes = scenes.Append(dontDestroyOnLoad);
            }
            if (includeAssets && assetStore != null)
            {
                scenes = scenes.Append(assetStore);
            }
            return scenes.SelectMany(scene => scene.Roots.ToArray()).Select(root => root.gameObject).ToArray();
        }

        internal static void Reset()
        {
            loaded.Clear();
            buildIndices.Clear();
            pending.Clear();
            active = null;
            beingSetUp = null;
            dontDestroyOnLoad = null;
            assetStore = null;
        }
    }
}
