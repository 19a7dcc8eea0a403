/*
 * Tooltip that shows an IDetails at a TooltipLocation passed by readonly reference, hides with an
 * optional instant flag, and has a settable Active state.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client.Menu.Tooltip;

    public interface IDetailsTooltip
    {
        bool Active { get; set; }
        void Show(IDetails details, in TooltipLocation location);
        void Hide(bool instantaneous = false);
    }
}
