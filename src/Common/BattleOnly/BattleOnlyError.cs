/*
 * Failure reasons handed to the battle-only onError callbacks. Unknown comes first, so it is the
 * default value.
 */
namespace SongsOfConquest.Common.BattleOnly
{
	public enum BattleOnlyError
	{
		Unknown,
		FailedToConnectOnline,
		FailedToCreateGame,
		FailedToJoinGame,
		GameDisconnected,
		GameDisbanded,
		FailedToConnect
	}
}
