/*
 * Zenject placeholder factories, one per widget interface. Each is an empty subclass so the
 * container can bind every widget kind to its own source, and calling Create on one returns a new
 * widget typed as that interface. The classes add no members, so all creation behaviour comes from
 * how each is bound at install time.
 */
using Zenject;

namespace SongsOfConquest.Client.UI
{
    // Factories for the menu widgets; each binding decides which prefab the factory instantiates.
    public class UITextFactory : PlaceholderFactory<IUIText>
    {
    }

    public class UITextMeshFactory : PlaceholderFactory<IUITextMesh>
    {
    }

    public class UIInputFieldFactory : PlaceholderFactory<IUIInputField>
    {
    }

    public class UITextMeshInputFieldFactory : PlaceholderFactory<IUITextMeshInputField>
    {
    }

    public class UITimeInputFieldFactory : PlaceholderFactory<IUITimeInputField>
    {
    }

    public class UIButtonFactory : PlaceholderFactory<IUIButton>
    {
    }

    public class UISliderFactory : PlaceholderFactory<IUISlider>
    {
    }

    public class UIToggleFactory : PlaceholderFactory<IUIToggle>
    {
    }

    public class UIDropdownFactory : PlaceholderFactory<IUIDropdown>
    {
    }

    public class UITextMeshDropdownFactory : PlaceholderFactory<IUITextMeshDropdown>
    {
    }

    public class UITransformFactory : PlaceholderFactory<IUITransform>
    {
    }

    public class UIImageFactory : PlaceholderFactory<IUIImage>
    {
    }

    public class UIListViewFactory : PlaceholderFactory<IUIListView>
    {
    }

    public class UIKeyBindingFactory : PlaceholderFactory<IUIKeyBinding>
    {
    }
}
