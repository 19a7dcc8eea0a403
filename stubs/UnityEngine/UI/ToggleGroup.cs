// Stand-in for the engine's ToggleGroup: keeps at most one member toggle on (exactly one unless switching off is allowed).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool _allowSwitchOff;
        private List<Toggle> _registered;

        public bool allowSwitchOff
        {
            get { return _allowSwitchOff; }
            set { _allowSwitchOff = value; }
        }

        private List<Toggle> Members => _registered ??= new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!Members.Contains(toggle))
            {
                Members.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            Members.Remove(toggle);
        }

        // Switches every other member off.
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Unity throws ArgumentException here for a null or unregistered toggle; this stub
            // skips that check.
            foreach (Toggle other in Members.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }

                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return Members.Any(toggle => toggle.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return Members.Where(toggle => toggle.isOn);
        }

        public Toggle GetFirstActiveToggle()
        {
            return ActiveToggles().FirstOrDefault();
        }

        // Switching all off skips the group's one-on rule for this call.
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool allowed = allowSwitchOff;
            allowSwitchOff = true;
            try
            {
                foreach (Toggle toggle in Members.ToArray())
                {
                    if (sendCallback)
                    {
                        toggle.isOn = false;
                    }
                    else
                    {
                        toggle.SetIsOnWithoutNotify(false);
                    }
                }
            }
            finally
            {
                allowSwitchOff = allowed;
            }
        }

        // A group that forbids switching off starts with its first member on.
        protected override void Start()
        {
            base.Start();
            // Unity also runs this check on enable and switches off all but the first active
            // member when several are on; this stub does neither.
            if (!allowSwitchOff && !AnyTogglesOn() && Members.Count > 0)
            {
                Members[0].isOn = true;
            }
        }
    }
}
