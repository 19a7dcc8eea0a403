namespace SongsOfConquest.Common
{
	/// <summary>
	/// Controls whether a save is converted between online and hotseat play as it is loaded.
	/// </summary>
	public enum GameLoadConversionType
	{
		/// <summary> Just load the save as it is. </summary>
		None,
		/// <summary> The save is from an online game, and we need to convert it to a hotseat game. </summary>
		ToHotseat,
		/// <summary> The save is from a hotseat game, and we need to convert it to an online game. </summary>
		ToOnline
	}

}
