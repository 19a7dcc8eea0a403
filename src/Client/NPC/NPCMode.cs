/*
 * Byte-sized modes an NPC can be in, from Born through moving to three special modes.
 */
namespace SongsOfConquest.Client.NPC
{
	public enum NPCMode : byte
	{
		Born,
		AwaitingInstructions,
		Idle1,
		Idle2,
		Start,
		Move,
		Stop,
		Special1,
		Special2,
		Special3
	};
}
