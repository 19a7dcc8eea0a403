// Stand-in for the async library's destroy trigger: a cancellation token that fires when a game object is destroyed.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Gives a token that is canceled when the object is destroyed, adding one trigger component on
    /// first use and sharing it afterwards. A null object or component gets an already canceled
    /// token.
    /// </summary>
    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null)
            {
                return new CancellationToken(true);
            }

            if (!gameObject.TryGetComponent(out AsyncDestroyTrigger trigger))
            {
                trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            }

            return trigger.Token;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            return component == null ? new CancellationToken(true) : component.gameObject.GetCancellationTokenOnDestroy();
        }
    }

    internal sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private CancellationTokenSource _source;
        private bool _awake;

        // OnDestroy only reaches components that woke up, so a trigger on an inactive object is watched from the frame pump instead.
        internal CancellationToken Token
        {
            get
            {
                if (_source == null)
                {
                    _source = new CancellationTokenSource();
                    if (!_awake)
                    {
                        UniTaskLoop.AddPoller(() =>
                        {
                            if (this != null && !_awake)
                            {
                                return false;
                            }

                            if (this == null)
                            {
                                _source.Cancel();
                            }

                            return true;
                        });
                    }
                }

                return _source.Token;
            }
        }

        private void Awake()
        {
            _awake = true;
        }

        private void OnDestroy()
        {
            _source?.Cancel();
        }
    }
}
