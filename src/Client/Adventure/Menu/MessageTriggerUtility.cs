/*
 * Turns one message trigger into a shown message and returns a waiter for it. The header and body
 * are localized with the commander's name as an argument. The camera target is chosen from the
 * trigger's data: either a new object at a map point, which is handed back for the caller to
 * destroy, or the interacting commander's view object. The trigger's type then picks the show call
 * on the menu system, and that call gives the waiter.
 */
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Menu
{
    /// <summary>
    /// Shows the message of a message trigger through the adventure menu system. A focus point on
    /// the map gets a temporary target object, which the caller destroys when the trigger series
    /// ends.
    /// </summary>
    public static class MessageTriggerUtility
    {
        public static (Async waiter, GameObject targetToDestroy) HandleMessageTrigger(MessageTriggerData data,
            ILocalizationHandler localizationHandler, IClientAdventureFacade facade, ISoundManager soundManager,
            ICommanderViewManager commanderViewManager, ICartographyConverter converter, IAdventureMenuSystem adventureMenuSystem,
            IClientSettings clientSettings, ICommanderDefinition commanderDefinition, ICommanderState interactingCommander,
            bool didFadeToBlack)
        {
            // The interface is cast to its concrete class, so only an AdventureMenuSystem instance
            // can be passed; any other implementation makes the cast throw.
            var menuSystem = (AdventureMenuSystem)adventureMenuSystem;
            // Without a definition the name argument is empty, so key texts that insert a name get
            // an empty string.
            string commanderName = commanderDefinition != null ? localizationHandler.GetText(commanderDefinition.NameKey) : string.Empty;
            string header = localizationHandler.GetText(data.HeaderKey, commanderName);
            string body = localizationHandler.GetText(data.BodyKey, commanderName);

            GameObject target = null;
            GameObject targetToDestroy = null;
            // A focus position wins over commander focus. Only this case creates an object that
            // the caller must destroy.
            if (data.FocusOnPosition)
            {
                // The trigger's map point is converted to world space, and the new object is
                // placed there as the camera target.
                float3 worldPosition = converter.PointToWorld(new int2(data.FocusPosition.x, data.FocusPosition.y));
                targetToDestroy = new GameObject("MessageTriggerTarget");
                targetToDestroy.transform.position = new Vector3(worldPosition.x, worldPosition.y, worldPosition.z);
                target = targetToDestroy;
            }
            else if (data.FocusOnCommander && interactingCommander != null)
            {
                // The commander's existing view object is used and is not returned for
                // destruction. A commander without a view leaves the target null.
                target = commanderViewManager.GetViewLookup(interactingCommander.Id)?.WorldTransform.MonoTransform.gameObject;
            }

            // After a fade to black the camera cuts straight to the target instead of blending.
            bool instantBlend = didFadeToBlack;
            Async waiter;
            switch (data.Type)
            {
                case MessageTriggerType.LetterboxStoryText:
                    waiter = menuSystem.ShowLetterboxStoryText(header, body, data.SoundKey, target, data.TargetDistance, instantBlend, data.PanningOffset, data.PanningSpeed);
                    break;
                case MessageTriggerType.HintPopup:
                    // A hint popup takes no sound and no blend setting, only the target and its
                    // distance.
                    waiter = menuSystem.ShowHintPopup(header, body, target, data.TargetDistance);
                    break;
                case MessageTriggerType.PickupAndWin:
                    // This sequence is given the interacting commander's id rather than the target
                    // object.
                    waiter = menuSystem.ShowPickupAndWinSequence(header, body, data.SoundKey, interactingCommander.Id, data.TargetDistance);
                    break;
                default:
                    // Any other type, including plain story text, uses the story text display.
                    waiter = menuSystem.ShowStoryText(header, body, data.SoundKey, target, data.TargetDistance, instantBlend, data.PanningOffset, data.PanningSpeed);
                    break;
            }

            return (waiter, targetToDestroy);
        }
    }
}
