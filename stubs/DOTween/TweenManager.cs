// Stand-in for the tween library's manager: keeps the live root tweens and advances them from a hidden per-frame component.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        private static readonly List<Tween> ActiveTweens = new List<Tween>();
        private static TweenRunner _runner;

        internal static void Add(Tween tween)
        {
            ActiveTweens.Add(tween);
            if (_runner == null)
            {
                GameObject host = new GameObject("[DOTween]");
                // The host is hidden from the hierarchy in this stub, unlike DOTween, whose
                // [DOTween] object shows under DontDestroyOnLoad.
                host.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(host);
                _runner = host.AddComponent<TweenRunner>();
            }
        }

        internal static void Remove(Tween tween)
        {
            ActiveTweens.Remove(tween);
        }

        internal static Tween[] Snapshot()
        {
            return ActiveTweens.ToArray();
        }

        // Tweens added while this runs start moving on the next frame.
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween tween in Snapshot())
            {
                if (!tween.active)
                {
                    continue;
                }

                if (tween.HasDeadTarget())
                {
                    Remove(tween);
                    tween.Despawn(false);
                    continue;
                }

                try
                {
                    tween.Advance(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Tween killed after its target failed: " + e.Message);
                    Remove(tween);
                    tween.Despawn(false);
                }
            }
        }

        // The host object went away (for instance on an engine reset): drop every tween without callbacks.
        internal static void RunnerDestroyed(TweenRunner runner)
        {
            if (!ReferenceEquals(runner, _runner))
            {
                return;
            }

            _runner = null;
            foreach (Tween tween in Snapshot())
            {
                tween.Despawn(false);
            }

            ActiveTweens.Clear();
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }

        private void OnDestroy()
        {
            TweenManager.RunnerDestroyed(this);
        }
    }
}
