/*
 * Component with no behavior that stores a brick's type, grid cell, renderer references and
 * several position values in public fields; other code reads and sets these fields directly.
 */
namespace Titan.Misc
{
    using UnityEngine;

    public class BrickTypeAndSpriteRendererWrapper : MonoBehaviour
    {
        public Titan.Match.BrickType brickType;
        public int row;
        public int column;
        public SpriteRenderer spriteRenderer;
        public SpriteRenderer shadowSpriteRenderer;
        public SpriteRenderer leftPortalSpriteRenderer;
        public SpriteRenderer rightPortalSpriteRenderer;
        public MeshRenderer leftPortalWaveMeshRenderer;
        public MeshRenderer rightPortalWaveMeshRenderer;
        public int randomRow;
        public int randomColumn;
        public int closestBorderSign;
        public float startingPosX;
    }
}
