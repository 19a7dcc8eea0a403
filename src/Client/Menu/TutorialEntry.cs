/*
 * Holds an editor-authored tutorial definition and turns it into an immutable entry for one
 * combination of input mode, gamepad type and platform. CreateFor starts from the default
 * description key and pages, and swaps in the generic gamepad variants when the input mode is
 * Controller. Then, if per-type overrides are enabled, it picks Xbox or Playstation pages, falling
 * back to the pages chosen so far when a per-type list is empty. The result is a ConcreteEntry
 * record carrying the chosen content along with the entry's shared settings such as Id, category,
 * layout and delay.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using SongsOfConquest.SocialPlatforms;
using Platform = SongsOfConquest.SocialPlatforms.Platform;

namespace SongsOfConquest.Client.Menu
{
    [CreateAssetMenu(fileName = "TutorialEntry", menuName = "Commanders/TutorialEntry")]
    public class TutorialEntry : ManifestableObject
    {
        [SerializeField]
        private InputModeMask _showForInputModes = InputModeMask.Controller | InputModeMask.Keyboard; 
        [SerializeField]
        private bool _shouldBeShownInCodex = true;
        [SerializeField]
        private TutorialCategory _category;
        [SerializeField]
        private TutorialLayout _layout;

        [SerializeField]
        private string _headerKey;
        [SerializeField]
        private string _simpleDescriptionKey = string.Empty;
        [SerializeField]
        private List<TutorialPage> _pages;
        /// <summary>
        /// Being a byte, the delay ranges from 0 to 255; TutorialManager compares the stored show
        /// count against it.
        /// </summary>
        [SerializeField]
        [Tooltip("If larger than zero, it requires this many extra attempts by the game to show a tooltip before it is actually shown")]
        private byte _delay;

        [Header("Gamepad")]
        [Tooltip("Check this to override Simple Description or Tutorial Pages when playing with Gamepad.")]
        [FormerlySerializedAs("_overrideForGamepad")]
        [SerializeField]
        private bool _overrideForGenericGamepad;
        [SerializeField]
        private string _simpleDescriptionKeyGamepad;
        [FormerlySerializedAs("_pagesGamepad")]
        [SerializeField]
        private List<TutorialPage> _pagesGenericGamepad;

        [Tooltip(
            "Check this to override Tutorial Pages for different Gamepad Types.\n" +
            "Main use is to replace pictures with ones showing the correct Buttons Graphics to avoid Cert issues on Consoles" +
            "NOTE: These pages will be used instead of the ones from Override For Generic Gamepad")]
        [SerializeField]
        private bool _overrideForGamepadTypes;
        [SerializeField]
        private List<TutorialPage> _pagesXboxGamepad;
        [SerializeField]
        private List<TutorialPage> _pagesPlaystationGamepad;

        public ITutorialEntry CreateFor(InputMode inputMode, GamepadType gamepadType, Platform platform)
        {
            string simpleDescriptionKey = _simpleDescriptionKey;
            List<TutorialPage> pages = _pages;
            // The generic override replaces both the description key and the pages, but only in
            // Controller mode.
            if(_overrideForGenericGamepad && inputMode == InputMode.Controller)
            {
                simpleDescriptionKey = _simpleDescriptionKeyGamepad;
                pages = _pagesGenericGamepad;
            }

            // This block does not check the input mode, so a non-empty per-type list also applies
            // in keyboard mode when the gamepad type matches; it changes only the pages, never the
            // description key.
            if(_overrideForGamepadTypes)
            {
                // The platform overrides the gamepad type passed in: BattleNetPC uses Xbox pages
                // and NintendoSwitch uses Playstation pages.
                if(platform == Platform.BattleNetPC)
                {
                    gamepadType = GamepadType.Xbox;
                }
                if(platform == Platform.NintendoSwitch)
                {
                    gamepadType = GamepadType.Playstation;
                }

                List<TutorialPage> pagesToUseForXbox = _pagesXboxGamepad.Count > 0 ? _pagesXboxGamepad : pages;
                List<TutorialPage> pagesToUseForPlaystation = _pagesPlaystationGamepad.Count > 0 ? _pagesPlaystationGamepad : pages;
                
                // GamepadType.Platform shares the Xbox choice, and any other type keeps the pages
                // from before this block. For example, an empty Xbox list with the generic
                // override active in Controller mode yields the generic gamepad pages.
                pages = gamepadType switch
                        {
                            GamepadType.Xbox => pagesToUseForXbox,
                            GamepadType.Playstation => pagesToUseForPlaystation,
                            GamepadType.Platform => pagesToUseForXbox,
                            _ => pages
                        };
            }

            return new ConcreteEntry(Id,
                _showForInputModes,
                _shouldBeShownInCodex,
                _category,
                _layout,
                _headerKey,
                simpleDescriptionKey,
                pages,
                _delay);
        }
        
        private record ConcreteEntry(ushort Id,
                                     InputModeMask ShowForInputModes,
                                     bool ShouldBeShownInCodex,
                                     TutorialCategory Category,
                                     TutorialLayout Layout,
                                     string Header,
                                     string SimpleDescriptionKey,
                                     List<TutorialPage> SlideShowPages,
                                     byte Delay) : ITutorialEntry
        {
            /// <summary>
            /// Entries built here are never reported as obsolete.
            /// </summary>
            public bool IsObsolete => false;
        }
    }
}
