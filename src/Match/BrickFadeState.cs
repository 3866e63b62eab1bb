/*
 * The phase of the cycle that all fading bricks share: solid, fading out, ghost (not hit), fading in.
 */
namespace Titan.Match
{
	public enum BrickFadeState
	{
		Solid,
		FadeOut,
		Ghost,
		FadeIn
	}
}
