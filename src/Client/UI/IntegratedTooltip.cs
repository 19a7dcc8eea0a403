using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Client.UI
{
    // Where a selectable's details are drawn in place (gamepad): the drawer and the two containers.
    public struct IntegratedTooltip
    {
        public IntegratedTooltip(DetailsDrawer drawer, UITransform container, UITransform iconContainer)
        {
            Drawer = drawer;
            Container = container;
            IconContainer = iconContainer;
        }

        public DetailsDrawer Drawer { get; }
        public UITransform Container { get; }
        public UITransform IconContainer { get; }
    }
}
