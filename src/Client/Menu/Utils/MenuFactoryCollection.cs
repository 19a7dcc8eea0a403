/*
 * Builds the controls of options menus and keeps a record of everything it built. Each Create
 * method takes a fresh widget from its injected factory, activates it, appends the label to its
 * name, parents it, sets its starting values, forwards its change event to the caller's callback,
 * and adds it to a list for its kind. Interactive widgets that carry an OptionsSelectable
 * component are also gathered into one shared list across all kinds. The GetCreated methods copy a
 * list into a caller's list, and Clear or Dispose empties every list. A small private DiContainer,
 * built once in the constructor, injects each slider with the popup and localization services.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using SongsOfConquest.Client.Menu.Options;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu.Utils
{
    /// <summary>
    /// A single instance accumulates records of all widgets it creates until Clear is called, so
    /// one instance per menu keeps the GetCreated results scoped to that menu.
    /// </summary>
    public class MenuFactoryCollection : IMenuFactoryCollection, IConcreteMenuFactoryCollection, IDisposable
    {
        /// <summary>
        /// Two fields share the UIButtonFactory type, two share UIToggleFactory and three share
        /// UITransformFactory; only the Zenject Id on the constructor parameter tells them apart.
        /// </summary>
        private UITextFactory _textFactory;
        private UITextMeshFactory _textMeshFactory;
        private UIInputFieldFactory _inputFactory;
        private UITextMeshInputFieldFactory _textMeshInputFactory;
        private UITimeInputFieldFactory _timeInputFactory;
        private UIButtonFactory _buttonFactory;
        private UIButtonFactory _cleanButtonFactory;
        private UISliderFactory _sliderFactory;
        private UIToggleFactory _toggleFactory;
        private UIToggleFactory _tinyToggleFactory;
        private UIDropdownFactory _dropdownFactory;
        private UITextMeshDropdownFactory _textMeshDropdownFactory;
        private UITransformFactory _dividerFactory;
        private UIImageFactory _imageFactory;
        private UITransformFactory _horizontalLayoutFactory;
        private UITransformFactory _verticalLayoutFactory;
        private UIListViewFactory _listViewFactory;
        private UIKeyBindingFactory _keyBindingFactory;

        /// <summary>
        /// Held only so CreateInjectionContainer can bind them into the private container.
        /// </summary>
        private ISystemPopups _systemPopups;
        private SongsOfConquest.Common.Localization.ILocalizationHandler _localizationHandler;

        /// <summary>
        /// Separate from the application's container and holding just the two bindings from
        /// CreateInjectionContainer.
        /// </summary>
        private DiContainer _injectionContainer;

        /// <summary>
        /// Per-kind records in creation order; entries are only ever appended, and the lists are
        /// emptied as a whole by Clear.
        /// </summary>
        private List<IUIText> _texts = new List<IUIText>();
        private List<IUITextMesh> _textMeshes = new List<IUITextMesh>();
        private List<IUIInputField> _inputFields = new List<IUIInputField>();
        private List<IUITextMeshInputField> _textMeshInputFields = new List<IUITextMeshInputField>();
        private List<IUITimeInputField> _timeInputFields = new List<IUITimeInputField>();
        /// <summary>
        /// Holds both standard buttons and clean buttons, so GetCreatedButtons returns both
        /// together.
        /// </summary>
        private List<IUIButton> _buttons = new List<IUIButton>();
        private List<IUISlider> _sliders = new List<IUISlider>();
        private List<IUIToggle> _toggles = new List<IUIToggle>();
        /// <summary>
        /// Kept apart from _toggles, so GetCreatedToggles leaves out tiny toggles and
        /// GetCreatedTinyToggles leaves out normal ones.
        /// </summary>
        private List<IUIToggle> _tinyToggles = new List<IUIToggle>();
        private List<IUIDropdown> _dropdowns = new List<IUIDropdown>();
        private List<IUITextMeshDropdown> _textMeshDropdowns = new List<IUITextMeshDropdown>();
        private List<IUITransform> _dividers = new List<IUITransform>();
        private List<IUIImage> _images = new List<IUIImage>();
        private List<IUITransform> _horizontalLayouts = new List<IUITransform>();
        private List<IUITransform> _verticalLayouts = new List<IUITransform>();
        private List<IUIListView> _listViews = new List<IUIListView>();
        private List<IUIKeyBinding> _keyBindings = new List<IUIKeyBinding>();

        /// <summary>
        /// Mixed kinds in creation order, filled by TryAddSelection; texts, text meshes, dividers,
        /// layouts, list views and images never reach it.
        /// </summary>
        private List<OptionsSelectable> _allSelections = new List<OptionsSelectable>();

        /// <summary>
        /// The parameters tagged with an Id must have matching named bindings in the resolving
        /// container, since each Id picks one of several factories of the same type.
        /// </summary>
        public MenuFactoryCollection(
            UITextFactory textFactory, 
            UITextMeshFactory textMeshFactory,
            UIInputFieldFactory inputFactory, 
            UITextMeshInputFieldFactory textMeshInputFactory,
            UITimeInputFieldFactory timeInputFactory,
            UIButtonFactory buttonFactory, 
            [Inject(Id = "clean")] UIButtonFactory cleanButtonFactory, 
            UISliderFactory sliderFactory, 
            UIToggleFactory toggleFactory, 
            [Inject(Id = "tiny")] UIToggleFactory tinyToggleFactory, 
            UIDropdownFactory dropdownFactory, 
            UITextMeshDropdownFactory textMeshDropdownFactory,
            [Inject(Id = "divider")] UITransformFactory dividerFactory, 
            UIImageFactory imageFactory,
            [Inject(Id = "horizontalLayout")] UITransformFactory horizontalLayoutFactory, 
            [Inject(Id = "verticalLayout")] UITransformFactory verticalLayoutFactory, 
            UIListViewFactory listViewFactory, 
            UIKeyBindingFactory keyBindingFactory, 
            ISystemPopups systemPopups,
            SongsOfConquest.Common.Localization.ILocalizationHandler localizationHandler)
        {
            _textFactory = textFactory;
            _textMeshFactory = textMeshFactory;
            _inputFactory = inputFactory;
            _textMeshInputFactory = textMeshInputFactory;
            _timeInputFactory = timeInputFactory;
            _buttonFactory = buttonFactory;
            _cleanButtonFactory = cleanButtonFactory;
            _sliderFactory = sliderFactory;
            _toggleFactory = toggleFactory;
            _tinyToggleFactory = tinyToggleFactory;
            _dropdownFactory = dropdownFactory;
            _dividerFactory = dividerFactory;
            _imageFactory = imageFactory;
            _horizontalLayoutFactory = horizontalLayoutFactory;
            _verticalLayoutFactory = verticalLayoutFactory;
            _listViewFactory = listViewFactory;
            _keyBindingFactory = keyBindingFactory;
            _textMeshDropdownFactory = textMeshDropdownFactory;
            _systemPopups = systemPopups;
            _localizationHandler = localizationHandler;
            // Runs after every field is assigned because the bindings capture _systemPopups and
            // _localizationHandler by instance; moving it earlier would bind the still-null
            // fields.
            CreateInjectionContainer();
        }

        /// <summary>
        /// Disposing does only what Clear does; the widgets themselves stay as they are.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Empties the bookkeeping lists only; widgets already created keep their parents and event
        /// handlers, and lists passed to earlier GetCreated calls keep their copied entries.
        /// </summary>
        public void Clear()
        {
            _texts.Clear();
            _textMeshes.Clear();
            _inputFields.Clear();
            _textMeshInputFields.Clear();
            _timeInputFields.Clear();
            _buttons.Clear();
            _sliders.Clear();
            _toggles.Clear();
            _tinyToggles.Clear();
            _dropdowns.Clear();
            _textMeshDropdowns.Clear();
            _dividers.Clear();
            _images.Clear();
            _horizontalLayouts.Clear();
            _verticalLayouts.Clear();
            _listViews.Clear();
            _keyBindings.Clear();
            _allSelections.Clear();
        }

        /// <summary>
        /// FromInstance with AsSingle means every injected object receives these same two service
        /// objects.
        /// </summary>
        private void CreateInjectionContainer()
        {
            _injectionContainer = new DiContainer();
            _injectionContainer.Bind<ISystemPopups>().FromInstance(_systemPopups).AsSingle();
            _injectionContainer.Bind<SongsOfConquest.Common.Localization.ILocalizationHandler>().FromInstance(_localizationHandler).AsSingle();
        }

        /// <summary>
        /// Fills the injectable members of the given object from the two bindings; within this
        /// class only CreateSlider calls it.
        /// </summary>
        private void Inject(object injectable)
        {
            _injectionContainer.Inject(injectable);
            return;
        }

        /// <summary>
        /// Registers the widget as a menu selection when its root GameObject has an
        /// OptionsSelectable; GetComponent looks only at that GameObject, not at children.
        /// </summary>
        private void TryAddSelection(IUITransform obj)
        {
            // A widget without a MonoTransform is skipped here rather than failing on
            // GetComponent.
            if (obj.MonoTransform == null)
            {
                return;
            }

            OptionsSelectable selectable = obj.MonoTransform.GetComponent<OptionsSelectable>();
            if (selectable != null)
            {
                _allSelections.Add(selectable);
            }
            return;
        }

        /// <summary>
        /// Appends without clearing results, so calling twice with the same list yields every
        /// selection twice; the caller clears the list first if it wants a fresh copy.
        /// </summary>
        public void GetCreatedSelections(List<OptionsSelectable> results)
        {
            results.AddRange(_allSelections);
        }

        /// <summary>
        /// The label is appended to whatever name the factory gave, which keeps created objects
        /// distinguishable by label; texts are not checked for OptionsSelectable.
        /// </summary>
        public IUIText CreateText(IUITransform parent, string text)
        {
            IUIText textSelectable = _textFactory.Create();
            textSelectable.Active = true;
            textSelectable.Name += text;
            textSelectable.Text = text;
            textSelectable.Parent = parent;
            _texts.Add(textSelectable);
            return textSelectable;
        }

        /// <summary>
        /// Appends to results like every GetCreated method here; the caller owns and clears the
        /// list.
        /// </summary>
        public void GetCreatedTexts(List<IUIText> results)
        {
            results.AddRange(_texts);
        }

        public IUITextMesh CreateTextMesh(IUITransform parent, string text)
        {
            IUITextMesh textMeshSelectable = _textMeshFactory.Create();
            textMeshSelectable.Active = true;
            textMeshSelectable.Name += text;
            textMeshSelectable.Text = text;
            textMeshSelectable.Parent = parent;
            _textMeshes.Add(textMeshSelectable);
            return textMeshSelectable;
        }

        public void GetCreatedTextMeshes(List<IUITextMesh> results)
        {
            results.AddRange(_textMeshes);
        }

        /// <summary>
        /// The handler is attached even when callback is null; the null-conditional call then makes
        /// each change a no-op, and the handler ignores its argument and passes the captured input
        /// instead.
        /// </summary>
        public IUIInputField CreateInputField(IUITransform parent, string text, string tooltip, string value, Action<IUIInputField> callback = null)
        {
            IUIInputField input = _inputFactory.Create();
            input.Active = true;
            input.Name += text;
            input.Text = text;
            input.Parent = parent;
            input.Tooltip = new Tooltip.TooltipDescription(tooltip);
            // Assigned before the handler is attached, so a change event raised by this initial
            // assignment does not reach callback.
            input.InputFieldValue = value;
            input.OnInputFieldChanged += (x) =>
            {
                callback?.SafeInvoke(input);
            };
            _inputFields.Add(input);
            TryAddSelection(input);
            return input;
        }

        public void GetCreatedInputFields(List<IUIInputField> results)
        {
            results.AddRange(_inputFields);
        }

        /// <summary>
        /// Same sequence as CreateInputField, recorded in the text mesh input field list instead.
        /// </summary>
        public IUITextMeshInputField CreateTextMeshInputField(IUITransform parent, string text, string tooltip, string value, Action<IUITextMeshInputField> callback = null)
        {
            IUITextMeshInputField input = _textMeshInputFactory.Create();
            input.Active = true;
            input.Name += text;
            input.Text = text;
            input.Parent = parent;
            input.Tooltip = new Tooltip.TooltipDescription(tooltip);
            input.InputFieldValue = value;
            input.OnInputFieldChanged += (x) =>
            {
                callback?.SafeInvoke(input);
            };
            _textMeshInputFields.Add(input);
            TryAddSelection(input);
            return input;
        }

        /// <summary>
        /// Minutes and seconds are stored as given with no range check here, so for example 1 and
        /// 90 are passed through unchanged rather than normalized to 2 and 30.
        /// </summary>
        public IUITimeInputField CreateTimeInputField(IUITransform parent, string text, string tooltip, int minutes, int seconds, Action<IUITimeInputField> callback = null)
        {
            IUITimeInputField input = _timeInputFactory.Create();
            input.Active = true;
            input.Name += text;
            input.Text = text;
            input.Parent = parent;
            input.Tooltip = new Tooltip.TooltipDescription(tooltip);
            input.MinutesValue = minutes;
            input.SecondsValue = seconds;
            input.OnInputFieldChanged += (x) =>
            {
                callback?.SafeInvoke(input);
            };
            _timeInputFields.Add(input);
            TryAddSelection(input);
            return input;
        }

        public void GetCreatedTextMeshInputFields(List<IUITextMeshInputField> results)
        {
            results.AddRange(_textMeshInputFields);
        }

        public void GetCreatedTimeInputFields(List<IUITimeInputField> results)
        {
            results.AddRange(_timeInputFields);
        }

        /// <summary>
        /// The callback is wrapped rather than attached directly, so it takes no arguments and the
        /// clicked button passed by the event is dropped.
        /// </summary>
        public IUIButton CreateButton(IUITransform parent, string text, string tooltip, Action callback, MenuColor color)
        {
            IUIButton button = _buttonFactory.Create();
            button.Active = true;
            button.Name += text;
            button.Parent = parent;
            button.Text = text;
            button.Tooltip = new Tooltip.TooltipDescription(tooltip);
            button.OnClickedSelf += (x) =>
            {
                callback.SafeInvoke();
            };

            // Only skinnable buttons can be colored; Negative, Positive and Cautionary map to
            // Destructive, Constructive and Cautionary, and any other MenuColor leaves the skin as
            // the factory produced it.
            if (button is SkinnableUIButton b)
            {
                switch (color)
                {
                    case MenuColor.Negative:
                        b.SetColor(SkinnableUIButton.ButtonFunction.Destructive);
                        break;
                    case MenuColor.Positive:
                        b.SetColor(SkinnableUIButton.ButtonFunction.Constructive);
                        break;
                    case MenuColor.Cautionary:
                        b.SetColor(SkinnableUIButton.ButtonFunction.Cautionary);
                        break;
                }
            }
            else
            {
                // A button of another type is still recorded and returned; it only lacks the
                // color.
                Debug.LogWarning("Depricated button type no longer available for text " + text);
            }

            _buttons.Add(button);
            TryAddSelection(button);
            return button;
        }

        /// <summary>
        /// Built from the "clean" factory and sets no tooltip and no color, but is recorded in the
        /// same list as standard buttons.
        /// </summary>
        public IUIButton CreateCleanButton(IUITransform parent, string text, Action callback)
        {
            IUIButton button = _cleanButtonFactory.Create();
            button.Active = true;
            button.Name += text;
            button.Parent = parent;
            button.Text = text;
            button.OnClickedSelf += (x) =>
            {
                callback.SafeInvoke();
            };
            _buttons.Add(button);
            TryAddSelection(button);
            return button;
        }

        public void GetCreatedButtons(List<IUIButton> results)
        {
            results.AddRange(_buttons);
        }

        /// <summary>
        /// The callback receives the new value read from the sender; for example a slider from 0 to
        /// 1 dragged to the middle calls callback with 0.5.
        /// </summary>
        public IUISlider CreateSlider(IUITransform parent, string text, string tooltip, float startValue, float minValue, float maxValue, Action<float> callback)
        {
            IUISlider slider = _sliderFactory.Create();
            slider.Active = true;
            slider.Name += text;
            slider.Parent = parent;
            slider.Text = text;
            // Minimum and maximum go in before the value so startValue is judged against the new
            // range; if the slider clamps to its current range, setting the value first could cut
            // it to the old limits.
            slider.SliderMinValue = minValue;
            slider.SliderMaxValue = maxValue;
            slider.SliderValue = startValue;
            slider.Tooltip = new Tooltip.TooltipDescription(tooltip);
            slider.OnSliderValueChanged += (x) =>
            {
                callback.SafeInvoke(x.SliderValue);
            };
            _sliders.Add(slider);
            // Injected after its values are set and before it is returned, so its injected
            // services are present by the time the caller uses it.
            Inject(slider);
            TryAddSelection(slider);
            return slider;
        }

        public void GetCreatedSliders(List<IUISlider> results)
        {
            results.AddRange(_sliders);
        }

        /// <summary>
        /// The handler reads toggle.ToggleValue through the closure when the event fires, so the
        /// callback sees the value after the change.
        /// </summary>
        public IUIToggle CreateToggle(IUITransform parent, string text, string tooltip, bool startValue, Action<bool> callback)
        {
            IUIToggle toggle = _toggleFactory.Create();
            toggle.Active = true;
            toggle.Name += text;
            toggle.Parent = parent;
            toggle.Text = text;
            toggle.Tooltip = new Tooltip.TooltipDescription(tooltip);
            toggle.ToggleValue = startValue;
            toggle.OnToggleValueChanged += () =>
            {
                callback.SafeInvoke(toggle.ToggleValue);
            };
            _toggles.Add(toggle);
            TryAddSelection(toggle);
            return toggle;
        }

        public void GetCreatedToggles(List<IUIToggle> results)
        {
            results.AddRange(_toggles);
        }

        /// <summary>
        /// Same as CreateToggle but uses the "tiny" factory and records the result in _tinyToggles.
        /// </summary>
        public IUIToggle CreateTinyToggle(IUITransform parent, string text, string tooltip, bool startValue, Action<bool> callback)
        {
            IUIToggle toggle = _tinyToggleFactory.Create();
            toggle.Active = true;
            toggle.Name += text;
            toggle.Parent = parent;
            toggle.Text = text;
            toggle.Tooltip = new Tooltip.TooltipDescription(tooltip);
            toggle.ToggleValue = startValue;
            toggle.OnToggleValueChanged += () =>
            {
                callback.SafeInvoke(toggle.ToggleValue);
            };
            _tinyToggles.Add(toggle);
            TryAddSelection(toggle);
            return toggle;
        }

        public void GetCreatedTinyToggles(List<IUIToggle> results)
        {
            results.AddRange(_tinyToggles);
        }

        /// <summary>
        /// The options are set before the value because startValue is an index into them; with
        /// three options, 2 selects the third, and the callback later receives the chosen index,
        /// not the option.
        /// </summary>
        public IUIDropdown CreateDropdown(IUITransform parent, string text, string tooltip, List<UIDropdown.Option> options, int startValue, Action<int> callback)
        {
            IUIDropdown dropdown = _dropdownFactory.Create();
            dropdown.Active = true;
            dropdown.Name += text;
            dropdown.Parent = parent;
            dropdown.Text = text;
            dropdown.Tooltip = new Tooltip.TooltipDescription(tooltip);
            dropdown.SetDropdownOptions(options);
            dropdown.DropdownValue = startValue;
            dropdown.OnDropdownValueChanged += () =>
            {
                callback.SafeInvoke(dropdown.DropdownValue);
            };
            _dropdowns.Add(dropdown);
            TryAddSelection(dropdown);
            return dropdown;
        }

        public void GetCreatedDropdowns(List<IUIDropdown> results)
        {
            results.AddRange(_dropdowns);
        }

        /// <summary>
        /// Same order as CreateDropdown, using the text mesh dropdown factory and its option type.
        /// </summary>
        public IUITextMeshDropdown CreateTextMeshDropdown(IUITransform parent, string text, string tooltip, List<UITextMeshDropdown.Option> options, int startValue, Action<int> callback)
        {
            IUITextMeshDropdown dropdown = _textMeshDropdownFactory.Create();
            dropdown.Active = true;
            dropdown.Name += text;
            dropdown.Parent = parent;
            dropdown.Text = text;
            dropdown.Tooltip = new Tooltip.TooltipDescription(tooltip);
            dropdown.SetDropdownOptions(options);
            dropdown.DropdownValue = startValue;
            dropdown.OnDropdownValueChanged += () =>
            {
                callback.SafeInvoke(dropdown.DropdownValue);
            };
            _textMeshDropdowns.Add(dropdown);
            TryAddSelection(dropdown);
            return dropdown;
        }

        public void GetCreatedTextMeshDropdowns(List<IUITextMeshDropdown> results)
        {
            results.AddRange(_textMeshDropdowns);
        }

        /// <summary>
        /// Keeps the factory's width and replaces only the height; a height of 12 appends "Divider
        /// 12" to the name. Dividers are not checked for OptionsSelectable.
        /// </summary>
        public IUITransform CreateDivider(IUITransform parent, int height)
        {
            IUITransform divider = _dividerFactory.Create();
            divider.Active = true;
            divider.Name += "Divider " + height.ToString();
            divider.Parent = parent;
            divider.Size = new Vector2(divider.Size.x, height);
            _dividers.Add(divider);
            return divider;
        }

        public void GetCreatedDividers(List<IUITransform> results)
        {
            results.AddRange(_dividers);
        }

        /// <summary>
        /// The widget's root GameObject must carry a HorizontalOrVerticalLayoutGroup and a non-null
        /// MonoTransform, since neither is checked before spacing is written.
        /// </summary>
        public IUITransform CreateHorizontalLayout(IUITransform parent, float spacing = 8f)
        {
            IUITransform layout = _horizontalLayoutFactory.Create();
            layout.Active = true;
            layout.Name += "HorizontalLayout";
            layout.Parent = parent;
            layout.MonoTransform.GetComponent<HorizontalOrVerticalLayoutGroup>().spacing = spacing;
            _horizontalLayouts.Add(layout);
            return layout;
        }

        public void GetCreatedHorizontalLayouts(List<IUITransform> results)
        {
            results.AddRange(_horizontalLayouts);
        }

        /// <summary>
        /// Same as CreateHorizontalLayout but uses the vertical layout factory and list; the shared
        /// base component type lets one GetComponent call serve both.
        /// </summary>
        public IUITransform CreateVerticalLayout(IUITransform parent, float spacing = 8f)
        {
            IUITransform layout = _verticalLayoutFactory.Create();
            layout.Active = true;
            layout.Name += "VerticalLayout";
            layout.Parent = parent;
            layout.MonoTransform.GetComponent<HorizontalOrVerticalLayoutGroup>().spacing = spacing;
            _verticalLayouts.Add(layout);
            return layout;
        }

        public void GetCreatedVerticalLayouts(List<IUITransform> results)
        {
            results.AddRange(_verticalLayouts);
        }

        /// <summary>
        /// List views get a fixed name suffix and are not checked for OptionsSelectable.
        /// </summary>
        public IUIListView CreateListView(IUITransform parent)
        {
            IUIListView listView = _listViewFactory.Create();
            listView.Active = true;
            listView.Name += "ListView";
            listView.Parent = parent;
            _listViews.Add(listView);
            return listView;
        }

        public void GetCreatedListViews(List<IUIListView> results)
        {
            results.AddRange(_listViews);
        }

        /// <summary>
        /// Unlike the other Create methods it sets no name, label or callback; the caller
        /// configures the binding after it is returned, yet it is still registered as a selection.
        /// </summary>
        public IUIKeyBinding CreateKeyBinding(IUITransform parent)
        {
            IUIKeyBinding keyBinding = _keyBindingFactory.Create();
            keyBinding.Active = true;
            keyBinding.Parent = parent;
            _keyBindings.Add(keyBinding);
            TryAddSelection(keyBinding);
            return keyBinding;
        }

        public void GetCreatedKeyBindings(List<IUIKeyBinding> results)
        {
            results.AddRange(_keyBindings);
        }

        /// <summary>
        /// A null sprite is allowed: the name gets "NULL" and the factory's size is kept.
        /// </summary>
        public IUIImage CreateImage(IUITransform parent, Sprite sprite, bool preserveAspect = true)
        {
            IUIImage image = _imageFactory.Create();
            image.Active = true;
            image.Name += "Image " + (sprite != null ? sprite.name : "NULL");
            image.Parent = parent;
            image.Sprite = sprite;
            image.PreserveAspect = preserveAspect;
            if (sprite != null)
            {
                // Sprite bounds are in world units, so a 128 pixel wide sprite at 100 pixels per
                // unit gives a width of 1.28; the depth of the bounds is dropped when the size
                // becomes two dimensional.
                image.Size = sprite.bounds.size;
            }
            _images.Add(image);
            return image;
        }

        /// <summary>
        /// Returns images in creation order, including those created with a null sprite.
        /// </summary>
        public void GetCreatedImages(List<IUIImage> results)
        {
            results.AddRange(_images);
        }
    }
}
