/*
 * Declares an async dialogue display from a definition, an interaction payload and the interacting
 * commander's reference.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Dialogue;


namespace SongsOfConquest.Client.Menu
{
    public interface IDialogueMenu
    {
        Async ShowDialogue(DialogueDefinition definition, DialogueInteractionPayload interactionPayload, CommanderReference InteractingCommanderReference);
    }
}
