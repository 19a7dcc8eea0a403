/*
 * Shows a commander's portrait and passes pointer and gamepad events on to listeners as
 * CommanderHUDPortraitEvent values. Owners call SetCommander or SetHostile, which record what is
 * shown and fit the image. The static setups can fit any Image.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    // A commander's portrait: who it shows, in which style, and its selection events.
    public class CommanderHUDPortrait : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [SerializeField] private Image _image;
        [SerializeField] private Selectable _selectable;

        /// <summary>
        /// Only GetHostileFaction reads it, and that method copes with it being missing.
        /// </summary>
        [Inject] private IClientAdventureFacade _adventureFacade;

        public event Action<CommanderHUDPortraitEvent> OnUIEvent;

        public bool UsedInAdventureHUD { get; set; }
        public ICommanderState Commander { get; private set; }
        public CommanderPortraitType PortraitType { get; private set; }
        public bool IsHostile { get; private set; }
        public bool ShowsLevel { get; private set; }

        // Large portraits keep the picture's own proportions, centred on the frame.
        public static void SetupLargePortrait(Image image)
        {
            if (image == null)
            {
                return;
            }

            image.preserveAspect = true;
            image.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        }

        // Small portraits are framed around the commander's face: the pivot moves by its offset.
        public static void SetupSmallPortrait(Image image, Vector2 pivotOffset)
        {
            if (image == null)
            {
                return;
            }

            image.preserveAspect = true;
            // An offset of (0, 0.2) gives a pivot of (0.5, 0.7).
            image.rectTransform.pivot = new Vector2(0.5f, 0.5f) + pivotOffset;
        }

        /// <summary>
        /// Clears any earlier hostile state, so one portrait can be reused for another commander.
        /// </summary>
        public void SetCommander(ICommanderState commander, CommanderPortraitType portraitType = CommanderPortraitType.Standard, bool showLevel = true)
        {
            Commander = commander;
            PortraitType = portraitType;
            ShowsLevel = showLevel;
            IsHostile = false;
            SetupLargePortrait(_image);
        }

        // An army without a commander shows its hostile portrait.
        public void SetHostile(ICommanderState commander)
        {
            Commander = commander;
            PortraitType = CommanderPortraitType.Standard;
            // Hostile portraits never show a level.
            ShowsLevel = false;
            IsHostile = true;
            SetupLargePortrait(_image);
        }

        // The faction of a hostile army: that of its first troop, else its team's.
        public int GetHostileFaction(ICommanderState commander)
        {
            // With no facade or no troops, this falls back to the team's faction index.
            ITroopState troop = _adventureFacade?.Troops.GetForCommander(commander.Id).FirstOrDefault();
            return troop != null ? troop.Reference.FactionIndex : commander.TeamFactionIndex;
        }

        public Selectable GetSelectable()
        {
            return _selectable;
        }

        /// <summary>
        /// Each UI event is passed on unchanged; listeners decide what a click, a selection or a
        /// submit does.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            OnUIEvent?.Invoke(CommanderHUDPortraitEvent.Clicked);
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnUIEvent?.Invoke(CommanderHUDPortraitEvent.Selected);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnUIEvent?.Invoke(CommanderHUDPortraitEvent.Deselected);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnUIEvent?.Invoke(CommanderHUDPortraitEvent.Submit);
        }
    }
}
