/*
 * Splits each ball into three: the original ball stays, and two new balls are pulled from BallPool
 * at its position. One new direction is rotated by splitAngle and the other is mirrored across the
 * ball's direction. Both are passed through CircleCollisionSolver.ResolveReflectionWithClamp
 * before spawning.
 */
using UnityEngine;
using Titan.Misc;
namespace Titan.Match
{
	public class PowerUp_PowerOfThree : PowerUp_Immediate
	{
		[Range(10, 90)]
		[SerializeField]
		private float splitAngle = 30;
		private Quaternion splitQuaternion;

		public override void InitializePowerUp()
		{
			base.InitializePowerUp();
			splitQuaternion = Quaternion.Euler(0, 0, splitAngle);
		}

		public override void PowerUp_OnActivate(Ball ball)
		{
			// For example, with direction (0, 1) and a 30-degree angle, this gives (-0.5, 0.866),
			// and the dot product is 0.866.
			Vector2 lastVectorRight = splitQuaternion * ball.Direction;
			float dotToSurface = lastVectorRight.x * ball.Direction.x + lastVectorRight.y * ball.Direction.y;


			// Reflects the rotated vector across the ball's direction, which is 2d(d·v) - v.
			// Continuing the example, it gives (0.5, 0.866), the same angle on the other side.
			Vector2 lastVectorLeft = lastVectorRight + 2 * (ball.Direction * dotToSurface - lastVectorRight);

			lastVectorRight = CircleCollisionSolver.ResolveReflectionWithClamp(new Vector2(lastVectorRight.x, -lastVectorRight.y), lastVectorRight);
			lastVectorLeft = CircleCollisionSolver.ResolveReflectionWithClamp(new Vector2(lastVectorLeft.x, -lastVectorLeft.y), lastVectorLeft);
			 
			BallPool.Instance.Pull(ball.transform.position, lastVectorRight);
			BallPool.Instance.Pull(ball.transform.position, lastVectorLeft);
		}
	}
}
