/*
 * Builds the tooltip for a commander's experience bar. Callers fill the public fields, then Draw
 * adds a title, a tinted description, a divider and a value line to the drawer, in that
 * top-to-bottom order.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ExperienceBarDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.BottomLeft;
        public bool IsSecondary { get; set; }

        public int Current;
        public int Max;
        public bool ReachedLevelMax;
        public string LocalizedName;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            string title = loc.GetText("Commanders/Tooltip/Experience");

            // At max level the message takes LocalizedName as its argument; otherwise a generic
            // bar description is shown.
            string description = ReachedLevelMax ?
                loc.GetText("Adventure/NotificationHUD/CommanderMaxLevel", LocalizedName)
                : loc.GetText("Commanders/Tooltip/Description/ExperienceBar");


            drawer.AddText(title, FontType.SizeXL, HorizontalAlignment.Middle, VerticalAlignment.Middle, FontColor.White);
            drawer.AddText(description.Color("C1AC82"), FontType.SizeL, HorizontalAlignment.Middle, VerticalAlignment.Middle, FontColor.White);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            drawer.AddImageDivider();

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Larger);

            string valueString = Current.ToString().ColorOrange();

            // Only the orange part is Current: with Current 300 and Max 500 the line reads "300 /
            // 500", while at max level only "300" appears.
            if (!ReachedLevelMax)
            {
                valueString += " / " + Max.ToString();
            }


            drawer.AddText(valueString, FontType.SizeM, HorizontalAlignment.Middle, VerticalAlignment.Middle, FontColor.White);
        }
    }
}
