/*
 * Builds a half-width details panel for a wielder shown as a destination: the localized,
 * highlighted wielder name goes into a centered title text, then an optional left-click
 * instruction follows.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Adventure.UI;

public class WielderEntryDestinationDetails : IDetails
{
    public DetailsFrame Frame => DetailsFrame.HalfWidth;
    public string WielderName;
    public bool CanMove;
    public bool IsSecondary {get;set;}

    public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
    {
        // WielderName is treated as a localization key, not display text.
        var wielderName = loc.GetText(WielderName).Highlight();
        var creatureDescriptionText = loc.GetText("Adventure/WielderList/DestinationDescription", wielderName);
        drawer.AddText(creatureDescriptionText, FontType.InformationalSymbols, HorizontalAlignment.Center, VerticalAlignment.Top, FontColor.Title);
        // Without CanMove, only the description is drawn.
        if (CanMove)
        {
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
            drawer.AddLabelWithImage(loc.GetText("Adventure/WielderList/DestinationSetInstruction"), InputType.LeftMouseClick);
        }
    }
}
