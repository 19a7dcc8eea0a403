/*
 * Scene helper that shows a fixed three-line dialogue through the injected dialogue menu each time
 * O is pressed. A camera manager with empty methods satisfies IDialogueCameraManager without
 * moving any camera.
 */
using SongsOfConquest.Client.Dialogue.DialogueTrigger;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure.Map;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.World.Seal.Direisen;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class DialogueTesterSceneManager : MonoBehaviour
    {
        [Inject] private IDialogueMenu _dialogueMenu;

        private void Update()
        {
            // GetKeyDown is true only on the frame the key goes down, so holding O opens one
            // dialogue per press.
            if (UnityEngine.Input.GetKeyDown(KeyCode.O))
            {
                // The entries alternate between the Commander and DirieStronghold personas and are
                // shown in the order added.
                var dd = new DialogueDefinition();
                
                dd.Entries.Add(new DialogueDefinitionEntry()
                {
                    Person = PersonaTypes.Commander,
                    Message = "Hejsan! Vad kul att du är här!",
                });
                
                dd.Entries.Add(new DialogueDefinitionEntry()
                {
                    Person = PersonaTypes.DirieStronghold,
                    Message = "Det tycker inte vi...",
                });
                
                dd.Entries.Add(new DialogueDefinitionEntry()
                {
                    Person = PersonaTypes.Commander,
                    Message = "Ok, förbered er på att bli nedslagna!",
                });
                    
                _dialogueMenu.ShowDialogue(dd, new DialogueInteractionPayload(), new CommanderReference()
                {
                    Name = "Cecilia"
                });
            }
        }
    }
    
    /// <summary>
    /// Every method has an empty body, so dialogue target setup, showing and hiding produce no
    /// camera changes.
    /// </summary>
    public class DebugDialogueCameraManager : IDialogueCameraManager
    {
        public void InitializeTargets(DialogueMenu.PersonaInformation[] allPersonas, DialogueMenu.PersonaInformation firstConversant, int interactorId)
        {
            
        }

        public void Show(DialogueMenu.PersonaInformation currentPersona, DialogueDefinitionEntry entry)
        {
            
        }

        public void Hide()
        {
            
        }
    }
}
