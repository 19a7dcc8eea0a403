// Stand-in for the game's dialogues: a dialogue's entries (who says what, with which header) and who is talking.
using System.Collections.Generic;

namespace SongsOfConquest.Common.Dialogue
{
    public enum PersonaTypes
    {
        Commander,
        DirieStronghold,
        Ghost,
        GhostKing,
        GhostLeader,
    }

    // What a line's header shows: the speaker's name (by default), the line's own header, or nothing.
    public enum DialogueHeaderType
    {
        Name,
        Outcome,
        NoName,
    }

    // One line of a dialogue.
    public class DialogueDefinitionEntry
    {
        // Each new line is told apart from the others of its dialogue.
        public string UniqueIdentifier = System.Guid.NewGuid().ToString();
        public PersonaTypes Person;
        public string Header;
        public DialogueHeaderType HeaderType;
        public string Message;
        public string SoundKey;
    }

    public class DialogueDefinition
    {
        public List<DialogueDefinitionEntry> Entries = new List<DialogueDefinitionEntry>();
    }

    // Who started the dialogue.
    public class DialogueInteractionPayload
    {
        public int InteractingCommanderId = -1;
    }
}
