/*
 * The four sides a menu animation can move along.
 */
namespace SongsOfConquest.Client.View
{
	public enum MenuAnimationDirection
	{
		Right,
		Left,
		Top,
		Bottom
	}
}
