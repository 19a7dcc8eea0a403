/*
 * Declares a factory for menu widgets, each built under a given parent transform: texts, text
 * meshes, input fields, buttons, sliders, toggles, dropdowns, dividers, layouts, list views, key
 * bindings and images. Most Create methods have a matching GetCreated method that fills a list the
 * caller owns. This lets a caller ask afterwards what the factory has made. Clear takes no
 * arguments and returns nothing.
 */
namespace SongsOfConquest.Client.Menu.Utils
{
    using System;
    using System.Collections.Generic;
    using UI;

    public interface IMenuFactoryCollection
    {
        void Clear();

        IUIText CreateText(IUITransform parent, string text);

        /// <summary>
        /// The GetCreated methods fill a list the caller passes in rather than returning a new
        /// collection. Whether that list is emptied first is up to the implementation.
        /// </summary>
        void GetCreatedTexts(List<IUIText> results);

        IUITextMesh CreateTextMesh(IUITransform parent, string text);

        void GetCreatedTextMeshes(List<IUITextMesh> results);

        /// <summary>
        /// The callback is optional and defaults to null, so a field can be made without one. The
        /// value string is passed separately from text and tooltip.
        /// </summary>
        IUIInputField CreateInputField(IUITransform parent, string text, string tooltip, string value, Action<IUIInputField> callback = null);

        void GetCreatedInputFields(List<IUIInputField> results);

        IUITextMeshInputField CreateTextMeshInputField(IUITransform parent, string text, string tooltip, string value, Action<IUITextMeshInputField> callback = null);

        /// <summary>
        /// The starting time is passed as minutes and seconds rather than as one total.
        /// </summary>
        IUITimeInputField CreateTimeInputField(IUITransform parent, string text, string tooltip, int minutes, int seconds, Action<IUITimeInputField> callback = null);

        void GetCreatedTextMeshInputFields(List<IUITextMeshInputField> results);

        void GetCreatedTimeInputFields(List<IUITimeInputField> results);

        IUIButton CreateButton(IUITransform parent, string text, string tooltip, Action callback, MenuColor color);

        /// <summary>
        /// Unlike CreateButton, this takes no tooltip and no MenuColor. This interface has no
        /// separate getter for these buttons.
        /// </summary>
        IUIButton CreateCleanButton(IUITransform parent, string text, Action callback);

        void GetCreatedButtons(List<IUIButton> results);

        IUISlider CreateSlider(IUITransform parent, string text, string tooltip, float startValue, float minValue, float maxValue, Action<float> callback);

        void GetCreatedSliders(List<IUISlider> results);

        IUIToggle CreateToggle(IUITransform parent, string text, string tooltip, bool startValue, Action<bool> callback);

        void GetCreatedToggles(List<IUIToggle> results);

        IUIToggle CreateTinyToggle(IUITransform parent, string text, string tooltip, bool startValue, Action<bool> callback);

        void GetCreatedTinyToggles(List<IUIToggle> results);

        /// <summary>
        /// The starting value is an int passed beside the options list, and the callback also
        /// receives an int.
        /// </summary>
        IUIDropdown CreateDropdown(IUITransform parent, string text, string tooltip, List<UIDropdown.Option> options, int startValue, Action<int> callback);

        IUITextMeshDropdown CreateTextMeshDropdown(IUITransform parent, string text, string tooltip, List<UITextMeshDropdown.Option> options, int startValue, Action<int> callback);

        void GetCreatedTextMeshDropdowns(List<IUITextMeshDropdown> results);

        void GetCreatedDropdowns(List<IUIDropdown> results);

        IUITransform CreateDivider(IUITransform parent, int height);

        void GetCreatedDividers(List<IUITransform> results);

        /// <summary>
        /// Spacing defaults to 8 when omitted, the same default as CreateVerticalLayout.
        /// </summary>
        IUITransform CreateHorizontalLayout(IUITransform parent, float spacing = 8f);

        void GetCreatedHorizontalLayouts(List<IUITransform> results);

        IUITransform CreateVerticalLayout(IUITransform parent, float spacing = 8f);

        void GetCreatedVerticalLayouts(List<IUITransform> results);

        IUIListView CreateListView(IUITransform parent);

        void GetCreatedListViews(List<IUIListView> results);

        IUIKeyBinding CreateKeyBinding(IUITransform parent);

        void GetCreatedKeyBindings(List<IUIKeyBinding> results);

        /// <summary>
        /// preserveAspect defaults to true.
        /// </summary>
        IUIImage CreateImage(IUITransform parent, UnityEngine.Sprite sprite, bool preserveAspect = true);

        void GetCreatedImages(List<IUIImage> results);

        /// <summary>
        /// This is a getter with no Create method here; it fills a list of
        /// Options.OptionsSelectable.
        /// </summary>
        void GetCreatedSelections(List<Options.OptionsSelectable> results);
    }
}
