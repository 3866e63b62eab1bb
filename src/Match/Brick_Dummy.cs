/*
 * A brick that takes no part in play: it starts with collisions ignored, reports itself as not
 * solid, and refuses all damage. It can hold a reference to another brick, and that reference is
 * cleared on each reset.
 */
using UnityEngine;
using Titan.Managers;

namespace Titan.Match
{
    public class Brick_Dummy : Brick
    {
        #region Private variables
        private Brick brickPointer;
        #endregion

        #region Public variables
        public Brick BrickPointer
        {
            set { brickPointer = value; }
            get { return brickPointer; }
        }
        #endregion

        #region Override methods
        protected override void OnInitialize()
        {
            base.OnInitialize();
            ignoreCollision = true;
        } // OnInitialize

        public override bool IsSolidState()
        {
            return false;
        }
        public override bool TakeDamage(int damage, Level level)
        {
            return false;
        } // TakeDamage

        public override void ResetBrick(int brickIndex)
        {
            base.ResetBrick(brickIndex);
            // Cleared so a reset brick does not keep pointing at the brick it referenced before.
            brickPointer = null;
        }
        #endregion
    }
}
