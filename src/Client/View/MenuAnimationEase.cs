namespace SongsOfConquest.Client.View
{
	/// <summary>
	/// Easing curves for menu animations: Linear, then In, Out and InOut variants of Sine, Quad,
	/// Cubic, Quart, Quint, Expo, Circ, Back, Elastic and Bounce.
	/// </summary>
	public enum MenuAnimationEase
	{
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		InBack,
		OutBack,
		InOutBack,
		InElastic,
		OutElastic,
		InOutElastic,
		InBounce,
		OutBounce,
		InOutBounce,
	}
}
