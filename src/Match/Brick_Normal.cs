/*
 * A brick with no behaviour beyond the base Brick class.
 */
namespace Titan.Match
{
    public class Brick_Normal : Brick
    {

    } // Brick_Normal
}
