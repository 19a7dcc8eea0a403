/*
 * A details entry for one commander stat. The drawer renders it as a title and a tinted
 * description, plus a breakdown of the base value and modifiers when any apply. Draw looks up
 * localized text by the stat type and keeps only the modifiers whose type matches that stat. It
 * hands them to DrawModifiers, which writes the base value and then one line per modifier trace.
 * Callers fill in the public fields before drawing; FactionLookup and AdventureFacade are used
 * only when modifiers are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Adventure
{
   public class CommanderStatDetails : IDetails
   {
      public DetailsFrame Frame => DetailsFrame.Default;
      public int Id;
      /// <summary>
      /// Shown as the base value at the top of the modifier breakdown.
      /// </summary>
      public int OriginalValue;
      public bool IsSecondary { get; set; }
      public List<BacteriaModifier> Modifiers = new List<BacteriaModifier>();
      public StatEntryType Type;
      public IFactionLookup FactionLookup;
      public ICommonAdventureFacade AdventureFacade;
      
      public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
      {
         List<BacteriaModifier> modsToDraw = new List<BacteriaModifier>();
         // Keys are built from the enum name, so Offense reads
         // "Commanders/Details/CommanderStat/Offense".
         String titleText = loc.GetText("Commanders/Details/CommanderStat/" + Type.ToString());
         String desc = loc.GetText("Commanders/Details/CommanderStat/Description/" + Type.ToString());
         drawer.AddText(titleText, FontType.Medium, HorizontalAlignment.Left, VerticalAlignment.Top);
         drawer.AddText(desc.Color("C1AC82"), FontType.Description, HorizontalAlignment.Left, VerticalAlignment.Top);

         // Each stat type accepts exactly one modifier type. Any other Type throws, but only when
         // at least one modifier exists, because the switch runs inside the loop.
         foreach (var mod in Modifiers)
         {
            switch (Type)
            {
               case StatEntryType.Offense:
                  if (mod.Type == BacteriaModifierType.CommanderAttackPower)
                  {
                     modsToDraw.Add(mod);
                  }
                  break;

               case StatEntryType.Defense:
                  if (mod.Type == BacteriaModifierType.CommanderDefensePower)
                  {
                     modsToDraw.Add(mod);
                  }
                  break;

               case StatEntryType.Movement:
                  if (mod.Type == BacteriaModifierType.CommanderMovement)
                  {
                     modsToDraw.Add(mod);
                  }
                  break;
               case StatEntryType.View:
                  if (mod.Type == BacteriaModifierType.CommanderView)
                  {
                     modsToDraw.Add(mod);
                  }
                  break;
               case StatEntryType.SpellDamagePower:
                  if (mod.Type == BacteriaModifierType.CommanderSpellDamagePower)
                  {
                     modsToDraw.Add(mod);
                  }
                  break;
               default:
                  throw new ArgumentOutOfRangeException();
            }
         }
         
         // With no matching modifiers, nothing is drawn after the description, not even the base
         // value.
         if (modsToDraw.Count > 0)
         {
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Tiny);
            drawer.AddImageDivider();
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
            DrawModifiers(drawer, loc, modsToDraw);
         }
      }
      
      public void DrawModifiers(IDetailsDrawer drawer, ILocalizationHandler loc, List<BacteriaModifier> modifiers)
      {
          // The resolver finds the owner and then the bacteria with the given id. SingleOrDefault
          // returns null when there is none and throws when more than one shares the id.
          var modifierTraces = modifiers.GetModifierTracesFromModifiers(loc, FactionLookup, 
              (ownerId,ownerType, bacteriaId) => AdventureFacade.Bacterias.GetOwner(ownerId,ownerType).Bacterias.SingleOrDefault(x=>x.Id == bacteriaId));

          string baseText = loc.GetText("Commanders/Details/CommanderStat/Base"); 
          // An OriginalValue of 5 appends " 5" to the localized base label.
          baseText += " " + OriginalValue.ToString();
          
          drawer.AddText(baseText, FontType.Small, HorizontalAlignment.Right, VerticalAlignment.Top);
          
          // Traces are drawn in the order returned, each right-aligned under the base line.
          foreach (string s in modifierTraces)
          {
              drawer.AddText(s, FontType.Small, HorizontalAlignment.Right, VerticalAlignment.Top);
          }
      }
   }
}
