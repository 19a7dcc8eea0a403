/*
 * Holds one animation clip for each NPC mode and looks the clip up by mode.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.NPC
{
    [Serializable]
    public struct NPCAnimationSetDefinition
    {
        public NPCAnimationDefinition idle1;
        public NPCAnimationDefinition idle2;
        public NPCAnimationDefinition start;
        public NPCAnimationDefinition move;
        public NPCAnimationDefinition stop;
        public NPCAnimationDefinition special1;
        public NPCAnimationDefinition special2;
        public NPCAnimationDefinition special3;

        /// <summary>
        /// Returns true for the eight named modes. Any other mode gives idle1 but returns false, so
        /// callers always get a usable definition and can still tell a fallback apart.
        /// </summary>
        public bool TryGet(NPCMode mode, out NPCAnimationDefinition definition)
        {
            switch (mode)
            {
                case NPCMode.Idle1:
                    definition = idle1;
                    break;

                case NPCMode.Idle2:
                    definition = idle2;
                    break;

                case NPCMode.Start:
                    definition = start;
                    break;

                case NPCMode.Move:
                    definition = move;
                    break;

                case NPCMode.Stop:
                    definition = stop;
                    break;

                case NPCMode.Special1:
                    definition = special1;
                    break;

                case NPCMode.Special2:
                    definition = special2;
                    break;

                case NPCMode.Special3:
                    definition = special3;
                    break;

                default:
                    definition = idle1;
                    return false;
            }

            return true;
        }
    }
}
