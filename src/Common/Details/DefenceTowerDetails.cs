using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Tooltip for a defence tower of a town: its name and level, the intro text of that level
    /// with the troop icon, and a pillaged line when it is pillaged.
    /// </summary>
    public struct DefenceTowerDetails : IDetails
    {
        public string Header;
        public int Level;
        public string IntroText;
        public GarrisonComponent GarrisonComp;
        public IFactionLookup FactionLookup;
        public string TroopIcon;
        public int FactionId;
        public bool IsPillaged;

        public DetailsFrame Frame => DetailsFrame.Default;

        private bool _isSecondary;

        public bool IsSecondary
        {
            get => _isSecondary;
            set => _isSecondary = value;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeader(Header);
            drawer.AddTextLeftRight(loc.GetText("Adventure/TroopManagementMenu/DefendingTowerLevel"), Level.ToString());
            drawer.AddSpace();
            drawer.AddText(TroopIcon + IntroText);

            if (IsPillaged)
            {
                drawer.AddText(loc.GetText("Adventure/TroopManagementMenu/DefendingTowerPillaged"));
            }
        }
    }
}
