/*
 * Gives each dialogue persona a camera target and moves the adventure focus camera between them.
 * InitializeTargets replaces any previous targets and starts the dialogue focus on the first
 * conversant. Show then retargets the camera to the current speaker, and Hide stops the focus and
 * destroys the targets.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Dialogue;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Points the adventure focus camera at the persona who speaks. Each persona gets a target
    /// object at its world position; the targets are removed when the dialogue hides.
    /// </summary>
    public class DialogueCameraManager : IDialogueCameraManager
    {
        private readonly IAdventureFocusCameraSystem _focusCameraSystem;
        /// <summary>
        /// Keyed by ConversantIndex. Each value is a root object made for the current dialogue and
        /// owned by this class.
        /// </summary>
        private readonly Dictionary<int, Transform> _targets = new Dictionary<int, Transform>();

        public DialogueCameraManager(IAdventureFocusCameraSystem focusCameraSystem)
        {
            _focusCameraSystem = focusCameraSystem;
        }

        public void InitializeTargets(DialogueMenu.PersonaInformation[] allPersonas, DialogueMenu.PersonaInformation firstConversant, int interactorId)
        {
            ClearTargets();
            foreach (DialogueMenu.PersonaInformation persona in allPersonas)
            {
                // A later persona whose index was already seen is skipped, so the first persona's
                // position is kept.
                if (_targets.ContainsKey(persona.ConversantIndex))
                {
                    continue;
                }

                // Named after the index, so index 2 gives DialogueTarget2.
                var target = new GameObject("DialogueTarget" + persona.ConversantIndex).transform;
                target.position = persona.WorldPosition;
                _targets.Add(persona.ConversantIndex, target);
            }

            // No focus starts when firstConversant is null or its index was not among allPersonas.
            if (firstConversant != null && _targets.TryGetValue(firstConversant.ConversantIndex, out Transform first))
            {
                _focusCameraSystem.StartDialogueInteractFocus(first);
            }
        }

        public void Show(DialogueMenu.PersonaInformation currentPersona, DialogueDefinitionEntry entry)
        {
            if (currentPersona != null && _targets.TryGetValue(currentPersona.ConversantIndex, out Transform target))
            {
                _focusCameraSystem.SetDialogueTarget(target);
            }
        }

        public void Hide()
        {
            _focusCameraSystem.StopFocus();
            ClearTargets();
        }

        private void ClearTargets()
        {
            foreach (Transform target in _targets.Values)
            {
                Object.Destroy(target.gameObject);
            }

            _targets.Clear();
        }
    }
}
