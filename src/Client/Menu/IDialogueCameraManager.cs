/*
 * Declares dialogue camera control, set up from all personas, a first conversant and an interactor
 * id. It is then shown per persona and entry, and hidden.
 */
using SongsOfConquest.Common.Dialogue;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public interface IDialogueCameraManager
    {
        void InitializeTargets(DialogueMenu.PersonaInformation[] allPersonas, DialogueMenu.PersonaInformation firstConversant, int interactorId);
        void Show(DialogueMenu.PersonaInformation currentPersona, DialogueDefinitionEntry entry);
        void Hide();
    }
}
