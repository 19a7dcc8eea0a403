// Stand-in for the game toolkit's coroutine host: a hidden behaviour that runs coroutines for plain C# objects.
using System.Collections;
using UnityEngine;

namespace Fennelia.Utilities.Coroutines
{
    public class CoroutineRunner : MonoBehaviour
    {
        // Makes a runner on its own object that survives scene loads.
        public static CoroutineRunner Create(string name)
        {
            GameObject host = new GameObject(name);
            DontDestroyOnLoad(host);
            return host.AddComponent<CoroutineRunner>();
        }

        // Runs the routines one after another, then the callback.
        public IEnumerator Sequence(IEnumerable routines, System.Action onComplete)
        {
            foreach (IEnumerator routine in routines)
            {
                if (routine != null)
                {
                    yield return StartCoroutine(routine);
                }
            }

            onComplete?.Invoke();
        }
    }
}
