/*
 * Builds menu screens from localization keys. Each Add method asks the factory collection for a
 * widget under the current parent and looks up label and tooltip text under a fixed prefix. Most
 * Add methods also link the widget into Selectable navigation with the widgets added before it.
 * Two stacks kept in step track layout nesting: the Start methods push a parent and its navigation
 * direction, EndLayout pops them, and every Add call uses the top parent. Navigation links build
 * up in one shared AutoNavigationMode record, so widgets are linked in the order they are added,
 * and SetAutoNavigationMode starts a new chain.
 */
using Fennelia.Utilities;
using Fennelia.Utilities.Collections;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu.Utils
{
    public class MenuFactoryController
    {
        /// <summary>
        /// The direction in which widgets that follow each other in a layout are linked.
        /// </summary>
        public enum NavigationMode
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Navigation state carried from one Add call to the next: the last widget of a vertical
        /// run and the widgets of the current horizontal row. Dispose resets it, so the object
        /// returned by SetAutoNavigationMode can bound a chain with a using block.
        /// </summary>
        public class AutoNavigationMode : IDisposable
        {
            public bool wrapAround;
            public Selectable prevVerticalSelectable;
            /// <summary>
            /// Widgets of the row in progress, in the order added; cleared when a vertical widget
            /// follows the row.
            /// </summary>
            public List<Selectable> prevHorizontalSelectables = new List<Selectable>();
            public NavigationMode prevNavigationMode;

            public AutoNavigationMode()
            {
                SetDefaultValues();
            }

            public void Dispose()
            {
                SetDefaultValues();
            }

            void SetDefaultValues()
            {
                wrapAround = false;
                prevVerticalSelectable = null;
                prevHorizontalSelectables.Clear();
                prevNavigationMode = NavigationMode.Vertical;
            }
        }

        private readonly IMenuFactoryCollection _factory;
        private readonly IClientSettings _clientSettings;
        private readonly IInputManager _inputManager;
        /// <summary>
        /// The root parent; it stays at the bottom of the parent stack.
        /// </summary>
        private readonly IUITransform _contentParent;
        private readonly ILocalizationHandler _localization;
        private readonly string _localizationPrefix;
        private readonly AutoNavigationMode _autoNavigationMode = new AutoNavigationMode();
        /// <summary>
        /// Both stacks start with one entry (root, Vertical) and are pushed and popped together, so
        /// their tops always describe the same layout.
        /// </summary>
        private Stack<IUITransform> _contentParentStack = new Stack<IUITransform>();
        private Stack<NavigationMode> _contentNavigationStack = new Stack<NavigationMode>();


        public MenuFactoryController(IMenuFactoryCollection factory, IClientSettings clientSettings, IInputManager inputManager, IUITransform contentParent, ILocalizationHandler localization, string localizationPrefix)
        {
            _factory = factory;
            _clientSettings = clientSettings;
            _inputManager = inputManager;
            _contentParent = contentParent;
            _contentParentStack.Push(_contentParent);
            _contentNavigationStack.Push(NavigationMode.Vertical);
            _localization = localization;
            _localizationPrefix = localizationPrefix;
        }

        public string GetText(string textKey)
        {
            // The key is looked up as prefix/key, with the bare key passed as TryGetText's second
            // argument; for example, prefix Options and key Volume give Options/Volume.
            return _localization.TryGetText(_localizationPrefix + "/" + textKey, textKey);
        }

        public string GetTooltip(string textKey)
        {
            // Appends /Tooltip, as in Options/Volume/Tooltip, and calls GetText, which takes no
            // second argument.
            return _localization.GetText(_localizationPrefix + "/" + textKey + "/Tooltip");
        }

        public IUITextMesh AddText(string textKey)
        {
            // Plain text is not linked into navigation.
            return _factory.CreateTextMesh(_contentParentStack.Peek(), GetText(textKey));
        }

        public void Clear()
        {
            // Destroys only the root's children; the layout stacks and the navigation state are
            // left as they are.
            _contentParent.DestroyAllChildren(false);
        }

        /// <summary>
        /// Returns the one shared instance each time, so every call gets the same object. Resetting
        /// its fields means the next selectable added has no widget above it.
        /// </summary>
        public AutoNavigationMode SetAutoNavigationMode(bool wrapAround = false)
        {
            _autoNavigationMode.wrapAround = wrapAround;
            _autoNavigationMode.prevVerticalSelectable = null;
            _autoNavigationMode.prevHorizontalSelectables.Clear();
            _autoNavigationMode.prevNavigationMode = NavigationMode.Vertical;

            return _autoNavigationMode;
        }

        /// <summary>
        /// Shows the text exactly as given, with no localization lookup.
        /// </summary>
        public IUITextMesh AddSimpleText(string text, FontType font = FontType.Bold)
        {
            var current = _factory.CreateTextMesh(_contentParentStack.Peek(), text);
            current.FontType = font;
            return current;
        }

        public IUIButton AddButton(string textKey, Action callback, MenuColor color = MenuColor.Accent)
        {
            var current = _factory.CreateButton(_contentParentStack.Peek(), GetText(textKey), GetTooltip(textKey), callback, color);

            SetupAutoNavigation(current);

            return current;
        }

        public IUIButton AddCleanButton(string textKey, Action callback)
        {
            var current = _factory.CreateCleanButton(_contentParentStack.Peek(), GetText(textKey), callback);

            SetupAutoNavigation(current);

            return current;
        }

        public IUISlider AddSlider(string textKey, float value, float minValue, float maxValue, Action<float> callback)
        {
            var current = _factory.CreateSlider(_contentParentStack.Peek(), GetText(textKey), GetTooltip(textKey), value, minValue, maxValue, callback);

            SetupAutoNavigation(current);

            return current;
        }

        public IUIToggle AddToggle(string textKey, bool value, Action<bool> callback)
        {
            var current = _factory.CreateToggle(_contentParentStack.Peek(), GetText(textKey), GetTooltip(textKey), value, callback);
            // Each value change plays the option-confirm sound, in addition to the callback the
            // caller passed.
            current.OnToggleValueChanged += () => MenuSoundManager.PlayMenuSound(MenuSounds.OPTION_CONFIRM);

            SetupAutoNavigation(current);

            return current;
        }

        public IUITextMeshDropdown AddTextMeshDropdown(string textKey, List<UITextMeshDropdown.Option> options, int value, Action<int> callback)
        {
            var current = _factory.CreateTextMeshDropdown(_contentParentStack.Peek(), GetText(textKey), GetTooltip(textKey), options, value, callback);

            SetupAutoNavigation(current);

            return current;
        }

        /// <summary>
        /// Builds a dropdown from the members of an enum. The localized options are listed in enum
        /// order, and the selected option index is mapped back to its enum value.
        /// </summary>
        public IUITextMeshDropdown AddTextMeshEnumDropdown<T>(string textKey, T currentValue, Action<T> setValue, bool reverse = false) where T : Enum
        {
            var options = new List<UITextMeshDropdown.Option>();
            int selectedIndex = 0;
            var values = (T[])Enum.GetValues(typeof(T));
            List<T> map = new List<T>();

            for(int i = 0; i < values.Length; i++)
            {
                var value = values[i];
                var contentProfileAttribute = value.GetAttributeOfType<ContentProfileAttribute>();
                // Values without a ContentProfileAttribute are always listed; tagged values are
                // listed only if the debug content profile includes their type, so the dropdown
                // can have fewer options than the enum.
                if (contentProfileAttribute == null || _clientSettings.Debug.ContentProfile.IsIncludedInProfile(contentProfileAttribute.type))
                {
                    // The label key is prefix/EnumTypeName/ValueName, for example
                    // Options/Quality/High.
                    var text = _localization.GetText(_localizationPrefix + "/" + value.GetType().Name + "/" + value.ToString());

                    options.Add(new UITextMeshDropdown.Option(text, ""));

                    if (Equals(value, currentValue))
                    {
                        // This is the position among the listed options, not among the enum's
                        // values. If the second value is filtered out, the third becomes index 1;
                        // if currentValue is filtered out, index 0 stays selected.
                        selectedIndex = map.Count;
                    }

                    // map[i] is the enum value behind option i, which the callback below relies
                    // on.
                    map.Add(value);
                }
            }

            return AddTextMeshDropdown(textKey, options, selectedIndex, (newIndex) =>
            {
                var value = map[newIndex];
                setValue?.Invoke(value);
            });
        }

        public IUITransform AddDivider(int height = 8)
        {
            return _factory.CreateDivider(_contentParentStack.Peek(), height);
        }

        public IUIKeyBinding AddKeyBinding()
        {
            return _factory.CreateKeyBinding(_contentParentStack.Peek());
        }

        public IUITextMeshInputField AddInputField(string textKey, object value, Action<string> callback)
        {
            // value must be non-null, since ToString is called on it to fill the field.
            var current = _factory.CreateTextMeshInputField(_contentParentStack.Peek(), GetText(textKey), GetTooltip(textKey), value.ToString(), (x) => {
                callback?.Invoke(x.InputFieldValue);
            });

            SetupAutoNavigation(current);

            return current;
        }

        public IUITimeInputField AddTimeInputField(string textKey, int minutes, int seconds, int sliderIncrementSeconds, int sliderMaxSeconds, Action<int, int> callback)
        {
            var current = _factory.CreateTimeInputField(_contentParentStack.Peek(), GetText(textKey), GetTooltip(textKey), minutes, seconds, (x) => {
                callback?.Invoke(x.MinutesValue, x.SecondsValue);
            });

            // Slider step and range are set after creation, in seconds.
            current.SetSliderValues(sliderIncrementSeconds, sliderMaxSeconds);

            SetupAutoNavigation(current);

            return current;
        }

        public IUITransform StartVerticalLayout()
        {
            // Both layouts are created with a fixed argument of 8.
            return StartLayout(_factory.CreateVerticalLayout(_contentParentStack.Peek(), 8), NavigationMode.Vertical);
        }

        public IUITransform StartHorizontalLayout()
        {
            return StartLayout(_factory.CreateHorizontalLayout(_contentParentStack.Peek(), 8), NavigationMode.Horizontal);
        }

        IUITransform StartLayout(IUITransform transform, NavigationMode navigationMode)
        {
            // Each Start call needs a matching EndLayout; until then, every later widget goes into
            // this layout.
            _contentParentStack.Push(transform);
            _contentNavigationStack.Push(navigationMode);
            return transform;
        }

        public void EndLayout()
        {
            // The root entry is never popped, so extra EndLayout calls do nothing instead of
            // emptying the stacks that every Add call peeks.
            if(_contentParentStack.Count == 1)
            {
                return;
            }
            else
            {
                _contentParentStack.Pop();
                _contentNavigationStack.Pop();
            }
        }

        /// <summary>
        /// Links the new selectable to the earlier ones using explicit navigation. Which links are
        /// made depends on the previous widget's mode and the current layout's mode. The right and
        /// down links of the new widget are set later, when the next widget is added.
        /// </summary>
        void SetupAutoNavigation<T>(T current) where T : class, IUITransform, IUISelectableHolder
        {
            var currentNavigationMode = _contentNavigationStack.Peek();
            IUISelectableHolder holder = current;
            if(current.MonoTransform != null)
            {
                // If the widget carries an OptionsSelectable component, that component's
                // selectable is linked instead of the widget's own.
                var optionsSelectable = current.MonoTransform.GetComponent<Menu.Options.OptionsSelectable>();
                if(optionsSelectable != null)
                {
                    holder = optionsSelectable;
                }    
            }
            var currentSelectable = holder.GetSelectable();
            if(currentSelectable == null)
            {
                // A widget with no selectable leaves the chain untouched, so the next widget links
                // to the one before it.
                return;
            }

            // A fresh Navigation replaces the widget's existing one, so only the links set here
            // and by later widgets exist.
            Navigation currentNavigation = new Navigation();
            currentNavigation.wrapAround = _autoNavigationMode.wrapAround;
            currentNavigation.mode = Navigation.Mode.Explicit;
            NavigationMode prevNavigationMode = _autoNavigationMode.prevNavigationMode;
            Selectable prevVerticalSelectable = _autoNavigationMode.prevVerticalSelectable;
            int prevHorizontalCount = _autoNavigationMode.prevHorizontalSelectables.Count;

            switch (prevNavigationMode)
            {
                case NavigationMode.Vertical:
                    // Previous widget was vertical: it links down to this one and this one links
                    // up to it. For the first widget of a chain there is nothing above, so no up
                    // link is made.
                    if(prevVerticalSelectable != null)
                    {
                        var prevNavigation = prevVerticalSelectable.navigation;
                        prevNavigation.selectOnDown = currentSelectable;
                        prevVerticalSelectable.navigation = prevNavigation;
                    }
                    currentNavigation.selectOnUp = prevVerticalSelectable;
                    break;
                case NavigationMode.Horizontal:
                    // Continuing a row: link left and right with the last row item, and up to the
                    // vertical widget before the row, so every item in the row goes up to the same
                    // widget. Two horizontal layouts with no vertical widget between them are
                    // linked as one row.
                    if (currentNavigationMode == NavigationMode.Horizontal)
                    {
                        // The list always holds at least one item here: the mode becomes
                        // Horizontal only after a widget is added to the list, and every place
                        // that clears the list also sets the mode back to Vertical.
                        var prevHorizontalSelectable = _autoNavigationMode.prevHorizontalSelectables[prevHorizontalCount - 1];
                        var prevHorizontalNavigation = prevHorizontalSelectable.navigation;
                        currentNavigation.selectOnLeft = prevHorizontalSelectable;
                        currentNavigation.selectOnUp = prevVerticalSelectable;
                        prevHorizontalNavigation.selectOnRight = currentSelectable;
                        prevHorizontalSelectable.navigation = prevHorizontalNavigation;
                    }
                    else
                    {
                        // A vertical widget after a row: every row item links down to it. Example:
                        // A, then a row of B and C, then D gives B.down = D, C.down = D and D.up =
                        // B.
                        for (int i = 0; i < prevHorizontalCount; i++)
                        {
                            var prevHorizontalSelectable = _autoNavigationMode.prevHorizontalSelectables[i];
                            var prevHorizontalNavigation = prevHorizontalSelectable.navigation;
                            prevHorizontalNavigation.selectOnDown = currentSelectable;
                            prevHorizontalSelectable.navigation = prevHorizontalNavigation;

                            if(i == 0)
                            {
                                // Up from the new widget goes to the first item of the row.
                                currentNavigation.selectOnUp = prevHorizontalSelectable;
                            }
                        }
                        _autoNavigationMode.prevHorizontalSelectables.Clear();
                    }
                    break;
                default:
                    break;
            }

            currentSelectable.navigation = currentNavigation;

            switch (currentNavigationMode)
            {
                case NavigationMode.Vertical:
                    // Only vertical widgets update this, so while a row is being built it still
                    // points to the widget above the row.
                    _autoNavigationMode.prevVerticalSelectable = currentSelectable;
                    break;
                case NavigationMode.Horizontal:
                    _autoNavigationMode.prevHorizontalSelectables.Add(currentSelectable);
                    break;
                default:
                    break;
            }

            _autoNavigationMode.prevNavigationMode = currentNavigationMode;
        }
    }
}
