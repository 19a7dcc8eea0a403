/*
 * Serializable settings for one NPC animation: start, length, a float2 timer, a framerate and a
 * looping flag.
 */
namespace SongsOfConquest.Client.NPC
{
	using System;
	using Unity.Mathematics;

	[Serializable]
	public struct NPCAnimationDefinition
    {
        public int start;
        public int length;
        public float2 timer;
        public float framerate;
        public bool looping;
    }
}
