/*
 * Supplies the details panel for one essence type of a commander. Draw writes the localized name
 * and title, keeps only the commander modifiers that belong to that essence, and hands them to
 * DrawModifiers when there are any or troop income is positive. DrawModifiers lists a troop-income
 * line first, then one trace per modifier, and ends with either a total or a large spacer.
 * essenceName is set in Draw and read in DrawModifiers, so Draw must run first.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Client.Adventure.UI
{
    /// <summary>
    /// Callers set AdventureFacade or BattleFacade; the bacteria lookup in DrawModifiers tries the
    /// adventure facade first.
    /// </summary>
    public class EssenceDetails : IDetails
    {
        #region Data

        public List<BacteriaModifier> CommanderBacteriaModifiers = new List<BacteriaModifier>();
        /// <summary>
        /// Essence gained from troops; it is not a bacteria modifier, but it is added into the
        /// total and shown first when positive.
        /// </summary>
        public int IncomeFromTroops;
        public EssenceType Type;
        public IFactionLookup FactionLookup;

        public ICommonAdventureFacade AdventureFacade;
        public ICommonBattleFacade BattleFacade;


        private string essenceName = String.Empty;
        private string longEssenceName = String.Empty;
        /// <summary>
        /// Selects the adventure header line and suppresses the total.
        /// </summary>
        public bool InAdventure = false;

        #endregion Data

        #region IDetails

        DetailsFrame IDetails.Frame => DetailsFrame.Normal;
        public bool IsSecondary { get; set; }

        void IDetails.Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            List<BacteriaModifier> allowedModifiers = new List<BacteriaModifier>();

            // Both keys are built from the enum member name, so each EssenceType needs entries
            // under these paths.
            essenceName = loc.GetText(string.Format("Units/Types/{0}", Type.ToString()));
            string title = loc.GetText(string.Format("Commanders/Details/CommanderStat/{0}", Type.ToString()));

            drawer.AddText(essenceName, FontType.P1, HorizontalAlignment.Left, VerticalAlignment.Middle);
            drawer.AddText(title.Color("C1AC82"), FontType.H2, HorizontalAlignment.Left, VerticalAlignment.Middle);

            foreach (BacteriaModifier modifier in CommanderBacteriaModifiers)
            {
                // Each essence keeps two modifier types: its per-troop gained modifier and its
                // troop conversion. The switch sits inside the loop, so an unsupported Type throws
                // only when there is at least one modifier.
                switch (Type)
                {
                    case EssenceType.Order:
                    if (modifier.Type == BacteriaModifierType.EssenceOrderPerTroopOrderGainedMod || modifier.Type == BacteriaModifierType.TroopOrderConversion)
                    {
                        allowedModifiers.Add(modifier);
                    }
                    break;
                    case EssenceType.Creation:
                    if(modifier.Type == BacteriaModifierType.EssenceCreationPerTroopCreationMod || modifier.Type == BacteriaModifierType.TroopCreationConversion)
                    {
                        allowedModifiers.Add(modifier);
                    }
                    break;
                    case EssenceType.Chaos:
                    if (modifier.Type == BacteriaModifierType.EssenceChaosPerTroopChaosGainedMod || modifier.Type == BacteriaModifierType.TroopChaosConversion)
                    {
                        allowedModifiers.Add(modifier);
                    }
                    break;
                    case EssenceType.Arcana:   
                    if(modifier.Type == BacteriaModifierType.EssenceArcanaPerTroopArcanaGainedMod || modifier.Type == BacteriaModifierType.TroopArcanaConversion)
                    {
                        allowedModifiers.Add(modifier);
                    }
                    break;
                    case EssenceType.Destruction:
                    if(modifier.Type == BacteriaModifierType.EssenceDestructionPerTroopDestructionMod || modifier.Type == BacteriaModifierType.TroopDestructionConversion)
                    {
                        allowedModifiers.Add(modifier);
                    }
                    break;
                    default:
                    throw new ArgumentOutOfRangeException(String.Format("Unsupported Essence type {0}", Type));
                }
            }

            //No need to draw modifiers if we don't have any, unless we have troop income from combat
            //This type of income is not a bacteria modifier, so it should be drawn separately
            if (IncomeFromTroops > 0 || allowedModifiers.Count > 0)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Present);
                drawer.AddImageDivider();
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Big);

                DrawModifiers(drawer, loc, allowedModifiers);
            }
        }

        #endregion IDetails

        #region Private Methods

        void DrawModifiers(IDetailsDrawer drawer, ILocalizationHandler loc, List<BacteriaModifier> modifiers)
        {
            List<string> applicationTraces = BacteriaModifierExtensions.GetModifierTracesFromModifiers(modifiers, loc,
            FactionLookup, (ownerId, ownerType, bacteriaId) =>
            {
                if (AdventureFacade != null)
                {
                    // SingleOrDefault yields null when no bacteria has the id and throws if more
                    // than one has it.
                    return AdventureFacade.Bacterias.GetOwner(ownerId, ownerType).Bacterias.SingleOrDefault(
                            x => x.Id == bacteriaId);
                }

                if (BattleFacade != null)
                {
                    return BattleFacade.Bacterias.GetOwner(ownerId, ownerType).Bacterias.SingleOrDefault(
                            x => x.Id == bacteriaId);
                }

                // With neither facade set, the trace receives null for the bacteria.
                return null;
            });

            if (InAdventure)
            {
                drawer.AddText(loc.GetText("Commanders/Tooltip/EssenceSources/Adventure", essenceName), FontType.P4, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.PrimaryLightGray);
            }

            // Income from troops is special, so we specifically look for it and draw it in first place
            if (IncomeFromTroops > 0)
            {
                string plusSign = string.Format("+{0}", IncomeFromTroops).ColorPositive();
                // The signed income fills the essence description, which in turn fills the troop
                // trace template.
                longEssenceName = loc.GetText(string.Format("Modifiers/Essence{0}/Description", Type), plusSign);

                //We make use of some of the game logic found in the Troop Essence tooltip to display the income from troops
                ParameterArray<string> args = new(longEssenceName);
                string tooltip = loc.GetText("Units/Tooltip/ModifierTraceTroops", args);
                drawer.AddText(tooltip, FontType.P2, HorizontalAlignment.Center, VerticalAlignment.Middle);
            }

            foreach (string applicationTrace in applicationTraces)
            {
                drawer.AddText(applicationTrace, FontType.P2, HorizontalAlignment.Center, VerticalAlignment.Middle);
            }

            // The total is troop income plus every AmountToAdd; for example, income 3 with
            // modifiers +2 and -1 gives 4.
            int finalValue = IncomeFromTroops;
            foreach (BacteriaModifier modifier in modifiers)
            {
                finalValue += modifier.AmountToAdd;
            }

            // The total appears only outside adventure and only when positive; otherwise a large
            // spacer closes the panel.
            if (!InAdventure && finalValue > 0)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Present);
                drawer.AddImageDivider();
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Present);
                drawer.AddText(loc.GetText("Commanders/Tooltip/EssenceSourcesTotal", finalValue), FontType.P4, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.PrimaryLightGray);
            } else {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Huge);
            }

        }

        #endregion Methods
    }
}
