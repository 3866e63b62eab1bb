/*
 * The game states: Home (the level tree, also called LevelTree and MainScreen) and Match. A value's
 * name is its prefab's name under Resources/GameStateObjects; Count sizes the arrays and means "none".
 */
namespace Titan.Managers
{
	public enum GameStateEnum
	{
		Home,
		Match,
		Count,
		LevelTree = Home,
		MainScreen = Home
	}
}
