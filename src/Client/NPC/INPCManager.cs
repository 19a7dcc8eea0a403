/*
 * Adds NPCs of a given type and removes NPCs by count alone; both counts default to one.
 */
namespace SongsOfConquest.Client.NPC
{
    using Cinemachine;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Unity.Mathematics;
    using Common.Startables;

    public interface INPCManager
    {
        void Add(NPCTypes type, int count = 1);
        void Remove(int count = 1);
    }
}
