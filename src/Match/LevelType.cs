/*
 * The kinds of level: clear every brick, reach the stars in time (StarHunt), the same with a visible
 * time limit, and the endless breakout rounds (spelt both ways by the code).
 */
namespace Titan.Match
{
	public enum LevelType
	{
		Regular,
		StarHunt,
		TimeLimit,
		Breakout,
		BreakOut = Breakout
	}
}
