/*
 * Byte-sized NPC kinds. Heron is pinned to 3, so no member has value 2: Pig is 0, Rat 1, Sheep 4
 * and Scorpion 5.
 */
namespace SongsOfConquest.Client.NPC
{
	public enum NPCTypes : byte
	{
		Pig,
		Rat,
		Heron = 3,
		Sheep,
		Scorpion,
	};
}
