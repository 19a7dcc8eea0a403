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

    public enum DialogueHeaderType
    {
        Outcome,
        NoName,
    }

    // One line of a dialogue.
    public class DialogueDefinitionEntry
    {
        public string UniqueIdentifier;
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
