// Stand-in for the adventure map's tooltip contents: plain records of what a tooltip shows, drawn as localized lines.
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public enum AdventureInteractionType
    {
        Invalid,
        Interact,
        Observe,
        Ambush,
        Activate,
        Teleport,
        Other
    }

    // Shared drawing of title, description and input instructions.
    public abstract class AdventureTooltipDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.Widget;
        public bool IsSecondary { get; set; }

        protected static void DrawTitle(IDetailsDrawer drawer, ILocalizationHandler loc, string titleKey, string secondaryTitleKey = null)
        {
            if (!string.IsNullOrEmpty(titleKey))
            {
                drawer.AddHeaderDivider(loc.GetText(titleKey));
            }
            if (!string.IsNullOrEmpty(secondaryTitleKey))
            {
                drawer.AddTextWithBackground(loc.GetText(secondaryTitleKey), string.Empty);
            }
        }

        protected static void DrawLine(IDetailsDrawer drawer, ILocalizationHandler loc, string key, string value = "")
        {
            if (!string.IsNullOrEmpty(key))
            {
                drawer.AddTextWithBackground(loc.GetText(key), value);
            }
        }

        public abstract void Draw(IDetailsDrawer drawer, ILocalizationHandler loc);
    }

    public class TitleDescriptionAndInputDetails : AdventureTooltipDetails
    {
        public string TitleKey;
        public string SecondaryTitleKey;
        public string DescriptionKey;
        public bool ShowInputInstruction;
        public string InputKey;
        public InputType InputType;
        public string SecondaryInputKey;
        public InputType SecondaryInputType;
        public string ThirdInputKey;
        public InputType ThirdInputType;

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, TitleKey, SecondaryTitleKey);
            DrawLine(drawer, loc, DescriptionKey);
            if (ShowInputInstruction)
            {
                DrawLine(drawer, loc, InputKey);
                DrawLine(drawer, loc, SecondaryInputKey);
                DrawLine(drawer, loc, ThirdInputKey);
            }
            drawer.AddSpace();
        }
    }

    public class AdventureBuildingDetails : AdventureTooltipDetails
    {
        public string TitleKey;
        public string SecondaryTitleKey;
        public string DescriptionKey;
        public bool IsCurrentLocal;
        public string InputKey;
        public InputType InputType;
        public string SecondaryInputKey;
        public InputType SecondaryInputType;
        public List<AdventureTownDetails.TroopAmounts> AvailableTroops = new List<AdventureTownDetails.TroopAmounts>();

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, TitleKey, SecondaryTitleKey);
            DrawLine(drawer, loc, DescriptionKey);
            foreach (var troop in AvailableTroops)
            {
                drawer.AddTextWithBackground(troop.LocalizedName, $"{troop.Amount} (+{troop.Income})");
            }
            if (IsCurrentLocal)
            {
                DrawLine(drawer, loc, InputKey);
                DrawLine(drawer, loc, SecondaryInputKey);
            }
            drawer.AddSpace();
        }
    }

    public class AdventurePartnershipCommanderDetails : AdventureTooltipDetails
    {
        public string NameKey;
        public int Level;
        public Color TeamColor;
        public List<SkillReference> Skills = new List<SkillReference>();
        public List<TroopDetails> Troops = new List<TroopDetails>();
        public List<ArtifactDetails> Artifacts = new List<ArtifactDetails>();

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, NameKey);
            drawer.AddTextWithBackground(loc.GetText("Commanders/Tooltip/Level"), Level.ToString());
            foreach (var troop in Troops)
            {
                troop.Draw(drawer, loc);
            }
            foreach (var artifact in Artifacts)
            {
                artifact.Draw(drawer, loc);
            }
            drawer.AddSpace();
        }
    }

    public class MapEntityIsConstructingDetails : AdventureTooltipDetails
    {
        public string ConstructingBuildingNameKey;
        public bool CanSelect;
        public bool IsCurrentLocal;

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, ConstructingBuildingNameKey);
            if (CanSelect && IsCurrentLocal)
            {
                DrawLine(drawer, loc, "Adventure/TooltipInstruction/Select");
            }
            drawer.AddSpace();
        }
    }

    public class MapEntityDidVisitDetails : AdventureTooltipDetails
    {
        public string NameKey;
        public bool IsOwner;
        public bool IsCurrentLocal;

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, NameKey);
            DrawLine(drawer, loc, "Adventure/Tooltips/Visited");
            drawer.AddSpace();
        }
    }

    public class MapEntityPreVisitDetails : AdventureTooltipDetails
    {
        public string NameKey;
        public bool IsGuarded;
        public bool ShowInteraction;
        public AdventureInteractionType InteractionType;
        public bool IsCurrentLocal;
        public bool BelongsToPartner;
        public bool BattlefieldIsOccupied;

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, NameKey);
            if (IsGuarded)
            {
                DrawLine(drawer, loc, "Adventure/Tooltips/Guarded");
            }
            if (ShowInteraction && InteractionType != AdventureInteractionType.Invalid)
            {
                DrawLine(drawer, loc, "Adventure/TooltipInstruction/" + InteractionType);
            }
            drawer.AddSpace();
        }
    }

    public class ArtifactPreVisitDetails : AdventureTooltipDetails
    {
        public string NameKey;
        public ArtifactDetails[] Artifacts = new ArtifactDetails[0];

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTitle(drawer, loc, NameKey);
            foreach (var artifact in Artifacts)
            {
                artifact.Draw(drawer, loc);
            }
            drawer.AddSpace();
        }
    }

    public class GroundGamepadDetails : AdventureTooltipDetails
    {
        public enum TileState
        {
            Unexplored,
            PathReachable,
            Unreachable
        }

        public GroundGamepadDetails(TileState state)
        {
            State = state;
        }

        public TileState State { get; }

        public static bool HasSameOutput(GroundGamepadDetails a, GroundGamepadDetails b)
        {
            return a.State == b.State;
        }

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawLine(drawer, loc, "Adventure/Tooltips/Ground/" + State);
        }
    }

    public class ResearchStackDetails : AdventureTooltipDetails
    {
        public class TierInfo
        {
            public int Tier;
            public bool IsOwned;
            public ResearchDefinition Definition;
            public List<IDetails> Bacterias = new List<IDetails>();
        }

        public ResearchStack Stack;
        public Sprite TopIcon;
        public int NumOwned;
        public bool MissingBuilding;
        public bool CanBuy;
        public bool MaxedOut;
        public bool YourTurn;
        public ITeamResourcesState AvailableResources;
        public List<TierInfo> TierInfos = new List<TierInfo>();

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            foreach (var tier in TierInfos)
            {
                drawer.AddTextWithBackground(loc.GetText("Adventure/Research/Tier"), (tier.Tier + 1) + (tier.IsOwned ? " *" : string.Empty));
                foreach (var bacteria in tier.Bacterias)
                {
                    bacteria.Draw(drawer, loc);
                }
            }
            if (MissingBuilding)
            {
                DrawLine(drawer, loc, "Adventure/Research/MissingBuilding");
            }
            else if (MaxedOut)
            {
                DrawLine(drawer, loc, "Adventure/Research/MaxedOut");
            }
            drawer.AddSpace();
        }
    }
}
