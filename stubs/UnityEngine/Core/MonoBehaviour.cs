// Stand-in for the engine's MonoBehaviour: a script component that runs coroutines and delayed invokes.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // While a loading scene's context injects its objects, they count as active, as in the engine, though they wake only after.
        internal static bool SceneObjectsAwaitingWake;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine called with a null routine.");
                return null;
            }
            if (isDestroyed || !(owner.activeInHierarchy || SceneObjectsAwaitingWake && owner.activeSelf))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineScheduler.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            CoroutineScheduler.Stop(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            CoroutineScheduler.Stop(this, routine);
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopAll(this);
        }

        public void Invoke(string methodName, float time)
        {
            InvokeScheduler.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            InvokeScheduler.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            InvokeScheduler.Cancel(this, null);
        }
    }
}
