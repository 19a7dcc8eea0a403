/*
 * Looks up NPC assets and settings by NPCTypes: a material, a movement speed given as a float2, a
 * mesh chosen by index, and an animation set.
 */
namespace SongsOfConquest.Client.NPC
{
    using Cinemachine;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Unity.Mathematics;
    using Common.Startables;

    public interface INPCDefinition
    {
        Material GetMaterial(NPCTypes type);
        float2 GetMovementSpeed(NPCTypes type);
        Mesh GetMesh(NPCTypes type, int index);
        NPCAnimationSetDefinition GetAnimationSet(NPCTypes type);
    }
}
