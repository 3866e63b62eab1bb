/*
 * The kinds of brick. A value is the index of its prefab in a BrickTheme and the byte a level stores
 * for it (255 there means no brick); at most 10 values, as the pools' arrays hold.
 */
namespace Titan.Match
{
	public enum BrickType
	{
		Normal,
		Stronger1Hp,
		Stronger2Hp,
		Stronger3Hp,
		Unbreakable,
		Unstable,
		Spawning,
		Gem,
		BorderPortal,
		Dummy
	}
}
