/*
 * Shows or hides a set of renderers and objects so they appear only during one time of day. It
 * re-checks once when enabled and again whenever the atmosphere reports a time change. Objects
 * that carry a DayNightEnablerObject only get their IsEnabled flag set, which leaves the visual
 * change to that component, while other objects are switched with SetActive. When both lists are
 * null or empty, every direct child is switched instead.
 */
using Fennelia.AtmosphereNS;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Map
{
    public class DayNightEnabler : MonoBehaviour
    {
        public GameObject[] Objects;
        public Renderer[] Renderers;

        public DayTime EnableOn;

        private void OnEnable()
        {
            Atmosphere.onTimeChanged += HandleTimeOfDayChanged;
            // Applies the current time right away, so the state is correct without waiting for the
            // next change event.
            HandleTimeOfDayChanged();
        }

        private void OnDisable()
        {
            // Detaching here stops a disabled instance from toggling objects it no longer
            // controls.
            Atmosphere.onTimeChanged -= HandleTimeOfDayChanged;
        }

        private void HandleTimeOfDayChanged()
        {
            // True only when the current time equals EnableOn, so every other time of day hides
            // the targets.
            bool isEnabled = EnableOn == Atmosphere.dayTime;

            if (Renderers != null && Renderers.Length != 0)
            {
                for (int i = 0; i < Renderers.Length; i++)
                {
                    var renderer = Renderers[i];
                    if (renderer != null)
                    {
                        renderer.enabled = isEnabled;
                    }
                }
            }

            if (Objects != null && Objects.Length != 0)
            {
                for (int i = 0; i < Objects.Length; i++)
                {
                    var obj = Objects[i];
                    if (obj == null) continue;

                    DayNightEnablerObject d = obj.GetComponent<DayNightEnablerObject>();
                    if (d != null)
                    {
                        d.IsEnabled = isEnabled;
                    }
                    else
                    {
                        obj.SetActive(isEnabled);
                    }

                }
            }

            // Fallback for an enabler set up with no explicit targets: its own children are
            // toggled.
            if (Objects == null || Objects.Length == 0)
            {
                if (Renderers == null || Renderers.Length == 0)
                {
                    for (int i = 0; i < transform.childCount; i++)
                    {
                        transform.GetChild(i).gameObject.SetActive(isEnabled);
                    }
                }
            }
        }
    }
}
