/*
 * Swept and overlap collision tests for a circular ball against the field borders, the player's
 * pad and a fixed brick grid of 8 columns by 14 rows that also holds moving bricks, plus helpers
 * that reshape a bounce direction. Each ResolveCollision_* method reads the ball's position,
 * direction and radius. It reports through out parameters how far the ball may still travel this
 * step, the new direction, or a corrected position, and writes contact points and normals into the
 * PowerUpEventData passed in. ResolveCollision_Borders takes the distance already found for bricks
 * or pad as an extra limit, so a border wins only when it is nearer. The brick search keeps two
 * index lists on the ball, each emptied at the start of its phase, so the same moving brick is not
 * tested twice. The clamp methods are separate steps that take a direction before and after a
 * bounce and return one with a minimum vertical or horizontal share.
 */
using System;
using System.Collections.Generic;
using Titan.GameStates;
using Titan.Managers;
using Titan.Match;
using static Titan.Match.PowerUp;
using UnityEngine;

namespace Titan.Misc
{
	/// <summary>
	/// Every member is static and works on the arguments and on the BrickPool, LevelManager and
	/// MatchGameState singletons. Outside its out parameters it writes only PowerUpEventData
	/// fields, the ball's two index lists, a brick's IsMovingRight and the controller's
	/// BreakoutHitDetected flag.
	/// </summary>
	public class CircleCollisionSolver
	{
		/// <summary>
		/// Height band below the pad's top. A ball squeezed between a moving pad and a border is
		/// lifted onto the pad when its center is at or above padYUp - 0.15; a ball lower down is
		/// pushed below the pad.
		/// </summary>
		private const float WALL_PUSH_TRESHOLD				= 0.15F;
		/// <summary>
		/// Margin of 0.001 that widens or narrows overlap tests and leaves a resolved ball just
		/// clear of the surface it touched. It also replaces a zero x direction so that slopes stay
		/// finite.
		/// </summary>
		private const float NUMERIC_ERROR_TOLERANCE			= 0.001f;
		/// <summary>
		/// Minimum absolute y part a resolved direction may keep in the two ResolveReflection
		/// clamps. At 0.5 the matching x part is sqrt(0.75), about 0.866, so the path stays at
		/// least 30 degrees away from horizontal.
		/// </summary>
		private const float REFLECTION_SLOPE_THRESHOLD		= 0.5F;
		/// <summary>
		/// Exponent applied to the pad offset in GetPadReflection. Above 1 it shrinks offsets under
		/// one world unit and enlarges larger ones: an offset of 0.5 becomes about 0.444 and an
		/// offset of 2 about 2.25.
		/// </summary>
		private const float PAD_REFLECTION_SLOPE_POWER		= 1.17F;
		/// <summary>
		/// Minimum absolute x part after a brick-corner reflection in ClampBrickCornerReflection;
		/// the y part then becomes sqrt(1 - 0.16), about 0.917.
		/// </summary>
		private const float BRICK_CORNER_REFLECTION_THRESHOLD	= 0.4F;

		//---------------------------------------------------------------------------
		public static bool IsIntersecting(Vector2 pos, float radius, Brick brick, Vector2 brickHalfSize)
		{
			// Static test of whether a circle at pos overlaps an axis-aligned box centered on the
			// brick's transform (x and y only) with half extents brickHalfSize.
			Vector2 delta = brick.transform.position;

			// The box grown by the radius plus the tolerance. A center outside it on either axis
			// cannot touch the brick, which the two early returns below reject cheaply.
			Vector2 intersectionSize = brickHalfSize;
			intersectionSize.x += radius + NUMERIC_ERROR_TOLERANCE;
			intersectionSize.y += radius + NUMERIC_ERROR_TOLERANCE;

			float dX = Mathf.Abs(pos.x - delta.x);
			float dY = Mathf.Abs(pos.y - delta.y);

			// Centers are too far away on X axis.
			if (dX >= intersectionSize.x)
				return false;

			// Centers are too far away on Y axis.
			if (dY >= intersectionSize.y)
				return false;

			// Circle's center lies within the brick's span on at least one axis, so it touches the brick's side.
			if (dX < brickHalfSize.x - NUMERIC_ERROR_TOLERANCE || dY < brickHalfSize.y - NUMERIC_ERROR_TOLERANCE)
				return true;

			// Gaps from the center to the nearest corner on each axis, each made 0.001 larger, so
			// a grazing corner counts as no hit. Example: half size (1, 0.5), radius 0.3, center
			// offsets (1.2, 0.6) give gaps 0.201 and 0.101, a squared sum of about 0.0506, below
			// 0.09, so the circle touches the corner.
			float distX = dX - brickHalfSize.x + NUMERIC_ERROR_TOLERANCE;
			float distY = dY - brickHalfSize.y + NUMERIC_ERROR_TOLERANCE;

			// Otherwise only the brick's corner can be touched.
			float cornerDistanceSqr = distX * distX + distY * distY;
			float radiusSqr = radius * radius;

			// Strict comparison: a corner lying exactly on the outline is not an intersection.
			return cornerDistanceSqr < radiusSqr;
		}

		//---------------------------------------------------------------------------
		public static void ResolveCollision_Borders(Vector4 borders, Ball ball, float moveDistance, float resolveMoveDistanceBricksOrPad, 
					out Vector2 resolveDirection, out float resolveMoveDistance, PowerUpEventData powerUpEventData)
		{
			// A ball flagged to ignore borders gets its own direction and the full distance back,
			// and the event data is left untouched.
			if (ball.IgnoreCollisionWithBorders)
			{
				resolveDirection = ball.Direction;
				resolveMoveDistance = moveDistance;
				return;
			}

			// The borders vector is read as x = left, y = right, z = bottom, w = top: a rightward
			// ball tests borders.y and a downward one borders.z. Each wall is found by
			// intersecting the center's path with the wall line moved inward by the radius, which
			// is where the center sits when the edge touches.
			Vector2 pos = ball.transform.position;
			Vector2 dir = ball.Direction;
			float radius = ball.Radius;

			// Outputs start as "no hit". Each accepted wall only shortens resolveMoveDistance, so
			// the horizontal test further down must beat the vertical result to replace it.
			resolveDirection = dir;
			resolveMoveDistance = moveDistance;

			Vector2 collisionPoint;
			float dist;

			// 1. Vertical

			float slope = dir.y / dir.x;
			// Center path written as y = slope * x + intercept, used to find both wall crossings.
			float intercept = pos.y - slope * pos.x;

			float x = 0F;
			if (dir.x > 0F)
			{
				x = borders.y - radius;
			}
			else if (dir.x < 0F)
			{
				x = borders.x + radius;
			}

			// Height of the center where it reaches the chosen side wall line.
			float y = slope * x + intercept;

			// Reflect if y is valid
			if (y <= borders.w - radius)
			{
				// The side wall counts only below the inset top line; above it, the top border is
				// met first and is handled next. Example: borders (-5, 5, -8, 8), radius 0.5, ball
				// at (0, 0) heading (0.6, 0.8): slope 1.333, x = 4.5, y = 6, below 7.5, so the
				// right wall is 7.5 away.
				collisionPoint = new Vector2(x, y);
				dist = (pos - collisionPoint).magnitude;

				// Taken only if nearer than both the remaining move and the distance already found
				// for bricks or pad. With a move of 10, the example above is cut to 7.5 and its x
				// direction flips to -0.6.
				if (dist < resolveMoveDistance && dist < resolveMoveDistanceBricksOrPad)
				{
					resolveMoveDistance = dist;
					resolveDirection.x = -resolveDirection.x;

					// After the flip, the sign points back into the field, so it serves as the
					// wall normal. The reported point is the center at impact moved one radius
					// toward the wall, which puts it on the wall itself.
					float sign = Mathf.Sign(resolveDirection.x);
					// The center at impact is taken along the incoming dir, not the flipped one.
					Vector2 borderCollisionPoint = pos + dir * resolveMoveDistance;
					powerUpEventData.borderCollisionPointAndNormal.x = borderCollisionPoint.x - sign * radius;
					powerUpEventData.borderCollisionPointAndNormal.y = borderCollisionPoint.y;
					powerUpEventData.borderCollisionPointAndNormal.z = sign;
					powerUpEventData.borderCollisionPointAndNormal.w = 0;
					powerUpEventData.hitBorder = true;
				}
			}

			// 2. Horizontal
			if (dir.y < 0F)
			{
				// Horizontal wall line chosen by the sign of dir.y; the matching x is then solved
				// from the same path line.
				y = borders.z + radius;
			}
			else if (dir.y > 0F)
			{
				y = borders.w - radius;
			}

			x = (y - intercept) / slope;
			// In the border example, y = 7.5 gives x = 5.625 and a distance of 9.375. That is
			// longer than the 7.5 already kept, so the top is not taken this step.
			collisionPoint = new Vector2(x, y);
			dist = (pos - collisionPoint).magnitude;

			// Only an upward ball is reflected here. For a downward ball the distance to the
			// bottom line is computed, but this method neither shortens its move nor flips it.
			if (dist < resolveMoveDistance && dist < resolveMoveDistanceBricksOrPad && dir.y > 0F)
			{
				resolveMoveDistance = dist;
				resolveDirection.y = -resolveDirection.y;

				// Normal (0, sign) points back down into the field; the reported point is moved
				// one radius up onto the top line.
				float sign = Mathf.Sign(resolveDirection.y);
				Vector2 borderCollisionPoint = pos + dir * resolveMoveDistance;
				powerUpEventData.borderCollisionPointAndNormal.x = borderCollisionPoint.x;
				powerUpEventData.borderCollisionPointAndNormal.y = borderCollisionPoint.y - sign * radius;
				powerUpEventData.borderCollisionPointAndNormal.z = 0;
				powerUpEventData.borderCollisionPointAndNormal.w = sign;
				powerUpEventData.hitBorder = true;
			}
		}

		//---------------------------------------------------------------------------
		public static void DetectBreakout(Ball ball)
		{
			// Sets the match controller's BreakoutHitDetected flag only in breakout mode and only
			// for objects whose IsBall is true; this method never clears the flag.
			if (LevelManager.Instance.IsBreakoutMode && ball.IsBall)
			{
				// The as cast yields null unless the current controller is a MatchLogicController,
				// so this path requires the match state to be running that controller.
				MatchLogicController logicController = MatchGameState.Instance.LogicController as MatchLogicController;
				logicController.BreakoutHitDetected = true;
			}
		}

		//---------------------------------------------------------------------------
		public static Vector2 GetPadReflection(float x, float halfSize, float padSlope)
		{
			// The signed power keeps the side of the offset and bends its size before the offset
			// is divided by halfSize. Because the power is taken on raw world units, the result
			// depends on the pad's size. Example: x = 0.5, halfSize 2, padSlope 1: 0.5^1.17 is
			// about 0.444, giving (0.222, 1), which normalizes to about (0.217, 0.976).
			x = Math.Sign(x) * Mathf.Pow(Mathf.Abs(x), PAD_REFLECTION_SLOPE_POWER);
			// padSlope is the vertical part before normalizing, so a larger ReflectionSlope makes
			// every pad bounce steeper. The corner and squeeze cases call this with (±1, 1),
			// giving (±1, padSlope) normalized, about (±0.707, 0.707) for a slope of 1.
			Vector2 direction = new Vector2(x / halfSize, padSlope);

			direction.Normalize();

			return direction;
		}

		//---------------------------------------------------------------------------
		public static bool ResolveCollision_Pad_MovingBricks(Ball ball, Pad pad, out Vector2 resolvePosition)
		{
			// Corrects the ball against the pad when bricks shift vertically. resolvePosition
			// starts as the current position and changes only when the method returns true.
			Vector2 pos = ball.transform.position;
			resolvePosition = pos;

			// Only a negative y offset from the moving bricks is handled; zero or positive falls
			// straight through to false.
			float yOffset = Ball.MovingBricksOffset.y;

			if (yOffset < 0)
			{
				Bounds lastValidBounds = pad.LastValidBounds;
				Bounds padBounds = pad.Bounds;

				Vector2 padCenter = padBounds.center;
				Vector2 padExtents = padBounds.extents;

				float padXLeft = padCenter.x - padExtents.x;
				float padXRight = padCenter.x + padExtents.x;
				// padY is the top edge of the current pad.
				float padY = padCenter.y + padExtents.y;

				float ballRadius = ball.Radius;

				Vector2 lastValidBoundsExtents = lastValidBounds.extents;
				// lastValidBoundsXLeft holds center plus extents, which is the right edge of the
				// last valid bounds; lastValidBoundsXRight holds its left edge.
				// ResolveCollision_Pad uses the same pairing.
				float lastValidBoundsXLeft = lastValidBounds.center.x + lastValidBoundsExtents.x;
				float lastValidBoundsXRight = lastValidBounds.center.x - lastValidBoundsExtents.x;

				// XLeft is the larger of the two right edges and XRight the smaller of the two
				// left edges, so the range from XRight to XLeft spans both the current and the
				// last valid pad.
				float XLeft = Mathf.Max(padXRight, lastValidBoundsXLeft);
				float XRight = Mathf.Min(padXLeft, lastValidBoundsXRight);

				if (pos.x >= XRight && pos.x <= XLeft)
				{
					// Check vertical collision
					float ball0 = pos.y - ballRadius;
					// ball0 is the bottom of the ball; ball1 is that point moved back by yOffset,
					// i.e. |yOffset| higher. A hit means the pad top lies between the two, within
					// the tolerance. Example: yOffset -0.2, center 1.0, radius 0.25, pad top 0.8
					// gives ball0 0.75 and ball1 0.95, so the ball is raised to 1.2.
					float ball1 = ball0 - yOffset;

					if (ball0 - NUMERIC_ERROR_TOLERANCE <= padY && ball1 + NUMERIC_ERROR_TOLERANCE >= padY)
					{
						// Subtracting a negative offset moves the ball up by |yOffset|.
						resolvePosition.y -= yOffset;
						return true;
					}
				}

				// outside X bounds
				else
				{
					// Gaps from the ball's edges to the span's edges: the first is positive when
					// the ball is left of the span, the second when it is right of it. The larger
					// one is the gap on the ball's own side, and it is negative only when the
					// circle reaches over that edge.
					float distXFromRight = XRight - (pos.x + ballRadius);
					float distXFromLeft = pos.x - ballRadius - XLeft;
					float distX = Mathf.Max(distXFromRight, distXFromLeft);

					if (distX < 0F)
					{
						// Adding the radius turns the gap into the horizontal distance from the
						// center to the span edge, between 0 and the radius. distY is how far
						// below the center the circle's outline crosses that edge. Example: radius
						// 0.5 and center 0.3 outside the edge give a gap of -0.2, a distance of
						// 0.3 and a distY of 0.4.
						distX += ballRadius;

						float distY = Mathf.Sqrt(ballRadius * ballRadius - distX * distX);
						// That crossing point replaces the ball's bottom in the same test as the
						// in-span case.
						float ball0 = pos.y - distY;
						float ball1 = ball0 - yOffset;

						if (ball0 - NUMERIC_ERROR_TOLERANCE <= padY && ball1 + NUMERIC_ERROR_TOLERANCE >= padY)
						{
							resolvePosition.y -= yOffset;
							return true;
						}
					}
				}
			}

			// Reached when the offset is not negative or no part of the ball spans the pad top.
			return false;
		}
		
		//---------------------------------------------------------------------------
		public static bool ResolveCollision_Pad(Vector4 borders, Ball ball, float moveDistance, Pad pad,
											out Vector2 resolveDirection, out float resolveMoveDistance, out Vector2 resolvePosition,
											PowerUpEventData powerUpEventData)
		{
			// About 0.7071, the component of the 45-degree normals reported for pad corners.
			float sqrtOfTwoHalfs = Mathf.Sqrt(0.5F);

			Vector2 pos = ball.transform.position;
			Vector2 dir = ball.Direction;
			float radius = ball.Radius;

			Bounds lastValidBounds = pad.LastValidBounds;
			Bounds padBounds = pad.Bounds;

			// Outputs start as "no change". The method returns true only on branches where the pad
			// has moved into the ball and resolvePosition is rewritten. Swept hits on faces or
			// corners set resolveMoveDistance, resolveDirection and hitPad and then return false.
			resolveDirection = dir;
			resolveMoveDistance = moveDistance;
			resolvePosition = pos;

			// A zero x direction is replaced locally by 0.001, with dir.y set to the positive
			// unit-length part, so the slope below is finite; resolveDirection keeps the original
			// direction.
			if (dir.x == 0)
			{
				dir.x = NUMERIC_ERROR_TOLERANCE;
				dir.y = Mathf.Sqrt(1F - dir.x * dir.x);
			}

			// End point of the center if the whole move were taken, used by every crossing test
			// below.
			Vector2 moveVec = pos + dir * moveDistance;

			Vector2 padCenter = padBounds.center;
			Vector2 padExtents = padBounds.extents;

			float padXRight = padCenter.x + padExtents.x;
			float padXLeft = padCenter.x - padExtents.x;
			float padYDown = padCenter.y - padExtents.y;
			float padYUp = padCenter.y + padExtents.y;

			// As in ResolveCollision_Pad_MovingBricks, lastValidBoundsXLeft is the right edge of
			// the last valid bounds and lastValidBoundsXRight its left edge.
			Vector2 lastValidBoundsExtents = lastValidBounds.extents;
			float lastValidBoundsXLeft = lastValidBounds.center.x + lastValidBoundsExtents.x;
			float lastValidBoundsXRight = lastValidBounds.center.x - lastValidBoundsExtents.x;
			
			// Broad vertical test: at the start or the end of the move, the ball must reach the
			// pad's band from above, and likewise from below.
			bool isColliding = (pos.y - radius <= padYUp || moveVec.y - radius <= padYUp);
			if (isColliding)
			{
				isColliding = (pos.y + radius >= padYDown || moveVec.y + radius >= padYDown);
			}

			if (isColliding)
			{
				// Horizontal range widened to both the current and the last valid pad, so a pad
				// that jumped since its last valid position is still found.
				float Xright = Mathf.Max(padXRight, lastValidBoundsXLeft);
				float Xleft = Mathf.Min(padXLeft, lastValidBoundsXRight);

				isColliding = (pos.x + radius >= Xleft || moveVec.x + radius >= Xleft) && (pos.x - radius <= Xright || moveVec.x - radius <= Xright);

				if (isColliding)
				{
					// Center path as a line, used by the swept face tests further down.
					float slope = dir.y / dir.x;
					float intercept = pos.y - slope * pos.x;

					// leftLow and rightLow sit on the pad's top edge; leftHigh and rightHigh sit
					// on its bottom edge.
					Vector2 leftLow	 = new Vector2(padXLeft, padYUp);
					Vector2 leftHigh = new Vector2(padXLeft, padYDown);

					Vector2 rightLow  = new Vector2(padXRight, padYUp);
					Vector2 rightHigh = new Vector2(padXRight, padYDown);

					// Collision distances
					bool circleCollidingInYWithTop      = pos.y - radius < padYUp;
					// Both flags true means the ball already overlaps the pad's height band at its
					// current position, so the pad may have moved into it. These branches return
					// true with a corrected position before any swept test runs.
					bool circleCollidingInYWithBottom   = pos.y + radius > padYDown;

					if (circleCollidingInYWithTop && circleCollidingInYWithBottom)
					{
						// Exactly one of these holds: the center is within the pad's height, above
						// its top, or below its bottom.
						bool circleInLineWithPad = pos.y <= padYUp && pos.y >= padYDown;
						bool circleOutsideOnTop = pos.y > padYUp;
						bool circleOutsideOnBottom = pos.y < padYDown;

						// Pad has moved right since its last valid position.
						if (lastValidBoundsXLeft < padXRight)
						{
							// Room between the ball's right edge and the right border, the most
							// the ball can be pushed sideways.
							float deltaX = borders.y - (pos.x + radius);

							// If circle is in line with Y position of pad.
							if (circleInLineWithPad)
							{
								// leftDistToCircle is negative when the ball's left edge is inside
								// the pad's right edge. A rightDistToCircle of zero or more means
								// the ball was clear of the last valid pad. Together they mean the
								// pad's right side swept into the ball during its move.
								float leftDistToCircle  = pos.x - radius - padXRight;
								float rightDistToCircle = pos.x - radius - lastValidBoundsXLeft;

								if (leftDistToCircle < 0 && rightDistToCircle >= 0)
								{
									// Circle is either squeezed against the border or only pushed by the pad.
									bool circleSimulation = deltaX <= -leftDistToCircle;
									// Squeezed when the border leaves no more room than the
									// overlap. Example: border 5, radius 0.5, center 4.2 gives a
									// room of 0.3. A pad edge at 4.1 overlaps by 0.4, so the ball
									// is squeezed; a pad edge at 3.9 overlaps by 0.2 and just
									// pushes the center to 4.401.
									if (circleSimulation)
									{
										// Circle is pushed up to the border.
										resolvePosition.x += deltaX;

										// After moving to the border, a center still over the pad
										// means the ball must leave vertically: it is lifted on
										// top when near the top, otherwise dropped below the pad.
										if (resolvePosition.x <= padXRight)
										{
											// A center within WALL_PUSH_TRESHOLD of the top, or
											// above it, goes up.
											if (pos.y >= padYUp - WALL_PUSH_TRESHOLD)
											{
												// This is the case when the ball is bouncing off from the side.
												resolvePosition.y += padYUp - pos.y + radius + NUMERIC_ERROR_TOLERANCE;
												// The new direction points up and to the right here;
												// its x part is turned left just after, away from
												// the right border.
												resolveDirection = GetPadReflection(1F, 1F, pad.ReflectionSlope);
											}
											else
											{
												// Places the ball's top just below the pad's bottom
												// and turns its direction downward.
												resolvePosition.y -= pos.y - padYDown + radius + NUMERIC_ERROR_TOLERANCE;
												resolveDirection.y = -Mathf.Abs(dir.y);
											}
										}
										else
										{
											// Circle is resolving collision with the pad's corner in this case
											float dX			= resolvePosition.x - padXRight;
											// dX is how far the center has passed the pad's right
											// edge, and dY is the outline's height over that edge,
											// so the ball rests on, or hangs under, the pad's
											// corner. Continuing the squeeze example: a dX of 0.4
											// with a radius of 0.5 gives a dY of 0.3.
											float dY			= Mathf.Sqrt(radius * radius - dX * dX);

											if (pos.y >= padYUp - WALL_PUSH_TRESHOLD)
											{
												// This is the case when the ball is bouncing off from the side.
												resolvePosition.y += dY + padYUp - pos.y + NUMERIC_ERROR_TOLERANCE;
												resolveDirection = GetPadReflection(1F, 1F, pad.ReflectionSlope);
											}
											else
											{
												resolvePosition.y -= dY + pos.y - padYDown + NUMERIC_ERROR_TOLERANCE;
												resolveDirection.y = -Mathf.Abs(dir.y);
											}
										}

										// Whichever way the ball left, its x direction now points
										// left, away from the border it was pushed against.
										resolveDirection.x = -Mathf.Abs(resolveDirection.x);
									}
									else
									{
										// Circle is pushed out of the pad.
										resolvePosition.x -= leftDistToCircle - NUMERIC_ERROR_TOLERANCE;
										// The pad keeps pushing the ball right, so the ball
										// travels right.
										resolveDirection.x = Mathf.Abs(dir.x);
									}

									// Contact reported on the pad's right side at the ball's
									// height, with normal (1, 0).
									powerUpEventData.hitPad = true;
									powerUpEventData.padCollisionPointAndNormal.x = padXRight;
									powerUpEventData.padCollisionPointAndNormal.y = pos.y;
									powerUpEventData.padCollisionPointAndNormal.z = 1F;
									powerUpEventData.padCollisionPointAndNormal.w = 0F;

									return true;
								}
							}
							// If circle is out of line on one side.
							else if (circleOutsideOnTop)
							{
								// yCirclePoint is the center's height above the pad top; resolveX
								// is the left point where the circle crosses the top line.
								float yCirclePoint = pos.y - padYUp;
								float resolveX = pos.x - Mathf.Sqrt(radius * radius - yCirclePoint * yCirclePoint);
								
								// That point lies in the strip the pad's right side swept over, so
								// the pad ran into the ball's lower left.
								if (resolveX > lastValidBoundsXLeft && resolveX < padXRight)
								{
									resolveDirection = GetPadReflection(1F, 1F, pad.ReflectionSlope);

									// Ball placed on the pad top, leaving the tolerance as a gap.
									resolvePosition.y = padYUp + ball.Radius + NUMERIC_ERROR_TOLERANCE;

									// Horizontal distance the new direction covers while rising to
									// that height. If it reaches the room left to the border, the
									// ball is placed against the border instead.
									float deltaOnXFromMove = resolveDirection.x * ((resolvePosition.y - pos.y) / resolveDirection.y);
									if (Mathf.Abs(deltaOnXFromMove) >= deltaX)
									{
										resolvePosition.x = borders.y - ball.Radius - NUMERIC_ERROR_TOLERANCE;
									}

									powerUpEventData.hitPad = true;
									powerUpEventData.padCollisionPointAndNormal.x = padXRight;
									powerUpEventData.padCollisionPointAndNormal.y = padYUp;
									// 45-degree normal, up and right, for the pad's top-right
									// corner.
									powerUpEventData.padCollisionPointAndNormal.z = sqrtOfTwoHalfs;
									powerUpEventData.padCollisionPointAndNormal.w = sqrtOfTwoHalfs;

									return true;
								}
							}
							else if (circleOutsideOnBottom)
							{
								// Center below the pad bottom: dist is negative, and resolveX is
								// the left point where the circle crosses the pad's bottom line.
								float dist			= pos.y - padYDown;
								float dY			= dist;
								float resolveX		= pos.x - Mathf.Sqrt(radius * radius - dist * dist);
								
								if (resolveX > lastValidBoundsXLeft && resolveX < padXRight)
								{
									// Horizontal overlap between the pad's right edge and that
									// crossing point, plus the tolerance.
									dist = padXRight - resolveX + NUMERIC_ERROR_TOLERANCE;

									// Not enough room to the border: the ball goes to the border
									// and is moved down out of the pad instead.
									if (dist >= deltaX)
									{
										deltaX -= NUMERIC_ERROR_TOLERANCE;

										if (deltaX < 0F)
										{
											deltaX = 0F;
										}

										// Position of the circle once pushed up to the border.
										float positionDist = pos.x + deltaX;
										// positionDist is the center's x once at the border. If it
										// is still under the pad, the ball drops until its top
										// meets the pad bottom; past the corner, dY adds the
										// outline's height over the corner to the negative center
										// offset.
										if (positionDist <= padXRight)
										{
											dY = pos.y + radius - padYDown;
										}
										else
										{
											positionDist -= padXRight;
											dY += Mathf.Sqrt(radius * radius - positionDist * positionDist);
										}

										resolvePosition.y -= dY + NUMERIC_ERROR_TOLERANCE;
										// The horizontal move is now limited to the room to the
										// border.
										dist = deltaX;

										resolveDirection.x = -Mathf.Abs(dir.x);
									}
									else
									{
										resolveDirection.x = Mathf.Abs(dir.x);
									}

									// Moves right by either the overlap or the room to the border;
									// the y direction is turned downward in both cases.
									resolvePosition.x += dist;
									resolveDirection.y = -Mathf.Abs(dir.y);

									powerUpEventData.hitPad = true;
									powerUpEventData.padCollisionPointAndNormal.x = padXRight;
									powerUpEventData.padCollisionPointAndNormal.y = padYDown;
									powerUpEventData.padCollisionPointAndNormal.z = sqrtOfTwoHalfs;
									// 45-degree normal, down and right, for the pad's bottom-right
									// corner.
									powerUpEventData.padCollisionPointAndNormal.w = -sqrtOfTwoHalfs;

									return true;
								}
							}
						}

						// Pad has moved left since its last valid position.
						else if (lastValidBoundsXRight > padXLeft)
						{
							// Mirror of the rightward case: room between the ball's left edge and
							// the left border.
							float deltaX = pos.x - radius - borders.x;

							// If circle is in line with Y position of pad.
							if (circleInLineWithPad)
							{
								// Mirrored signs: a positive leftDistToCircle means the ball's
								// right edge is inside the pad's left edge. A rightDistToCircle of
								// zero or less means the ball was clear of the last valid pad's
								// left edge.
								float leftDistToCircle  = pos.x + radius - padXLeft;
								float rightDistToCircle = pos.x + radius - lastValidBoundsXRight;

								if (rightDistToCircle <= 0 && leftDistToCircle > 0)
								{
									// Circle is either squeezed against the border or only pushed by the pad.
									bool circleSimulation = deltaX <= leftDistToCircle;
									// Squeezed against the left border when its room is no more
									// than the overlap.
									if (circleSimulation)
									{
										// Circle is pushed up to the border.
										resolvePosition.x -= deltaX;

										if (resolvePosition.x >= padXLeft)
										{
											if (pos.y >= padYUp - WALL_PUSH_TRESHOLD)
											{
												// This is the case when the ball is bouncing off from the side.
												resolvePosition.y += padYUp - pos.y + radius + NUMERIC_ERROR_TOLERANCE;
												// Up and to the left; the x part is turned right
												// just after.
												resolveDirection = GetPadReflection(-1F, 1F, pad.ReflectionSlope);
											}
											else
											{
												resolvePosition.y -= pos.y - padYDown + radius + NUMERIC_ERROR_TOLERANCE;
												resolveDirection.y = -Mathf.Abs(dir.y);
											}
										}
										else
										{
											// Circle is resolving collision with the pad's corner in this case
											float dX			= resolvePosition.x - padXLeft;
											float dY			= Mathf.Sqrt(radius * radius - dX * dX);

											if (pos.y >= padYUp - WALL_PUSH_TRESHOLD)
											{
												// This is the case when the ball is bouncing off from the side.
												resolvePosition.y += dY + padYUp - pos.y + NUMERIC_ERROR_TOLERANCE;
												resolveDirection = GetPadReflection(-1F, 1F, pad.ReflectionSlope);
											}
											else
											{
												resolvePosition.y -= dY + pos.y - padYDown + NUMERIC_ERROR_TOLERANCE;
												resolveDirection.y = -Mathf.Abs(dir.y);
											}
										}

										// The x direction now points right, away from the left
										// border.
										resolveDirection.x = Mathf.Abs(resolveDirection.x);
									}
									else
									{
										// Circle is pushed out of the pad.
										resolvePosition.x -= leftDistToCircle + NUMERIC_ERROR_TOLERANCE;
										// Pushed left by the overlap plus the tolerance, and the
										// ball travels left.
										resolveDirection.x = -Mathf.Abs(dir.x);
									}

									powerUpEventData.hitPad = true;
									powerUpEventData.padCollisionPointAndNormal.x = padXLeft;
									powerUpEventData.padCollisionPointAndNormal.y = pos.y;
									powerUpEventData.padCollisionPointAndNormal.z = -1F;
									powerUpEventData.padCollisionPointAndNormal.w = 0F;

									return true;
								}
							}
							// If circle is out of line on one side.
							else if (circleOutsideOnTop)
							{
								// Mirror: resolveX is the right point where the circle crosses the
								// top line, and it must lie in the strip swept by the pad's left
								// side.
								float yCirclePoint = pos.y - padYUp;
								float resolveX = pos.x + Mathf.Sqrt(radius * radius - yCirclePoint * yCirclePoint);
								
								if (resolveX < lastValidBoundsXRight && resolveX > padXLeft)
								{
									resolveDirection = GetPadReflection(-1F, 1F, pad.ReflectionSlope);

									resolvePosition.y = padYUp + ball.Radius + NUMERIC_ERROR_TOLERANCE;

									float deltaOnXFromMove = resolveDirection.x * ((resolvePosition.y - pos.y) / resolveDirection.y);
									if (Mathf.Abs(deltaOnXFromMove) >= deltaX)
									{
										// Ball placed against the left border.
										resolvePosition.x = borders.x + ball.Radius + NUMERIC_ERROR_TOLERANCE;
									}

									powerUpEventData.hitPad = true;
									powerUpEventData.padCollisionPointAndNormal.x = padXLeft;
									powerUpEventData.padCollisionPointAndNormal.y = padYUp;
									powerUpEventData.padCollisionPointAndNormal.z = -sqrtOfTwoHalfs;
									powerUpEventData.padCollisionPointAndNormal.w = sqrtOfTwoHalfs;

									return true;
								}
							}
							else if (circleOutsideOnBottom)
							{
								// Mirror of the bottom case, using the circle's right crossing
								// point with the pad bottom.
								float dist			= pos.y - padYDown;
								float dY			= dist;
								float resolveX		= pos.x + Mathf.Sqrt(radius * radius - dist * dist);
								
								if (resolveX < lastValidBoundsXRight && resolveX > padXLeft)
								{
									dist = resolveX - padXLeft + NUMERIC_ERROR_TOLERANCE;

									if (dist >= deltaX)
									{
										deltaX -= NUMERIC_ERROR_TOLERANCE;

										if (deltaX < 0F)
										{
											deltaX = 0F;
										}

										// Position of the circle once pushed up to the border.
										float positionDist = pos.x - deltaX;
										// Center x after moving to the left border. Past the pad's
										// left edge the corner formula applies; positionDist turns
										// negative there, but it is only used squared.
										if (positionDist >= padXLeft)
										{
											dY = pos.y + radius - padYDown;
										}
										else
										{
											positionDist -= padXLeft;
											dY += Mathf.Sqrt(radius * radius - positionDist * positionDist);
										}

										resolvePosition.y -= dY + NUMERIC_ERROR_TOLERANCE;
										dist = deltaX;

										resolveDirection.x = Mathf.Abs(dir.x);
									}
									else
									{
										resolveDirection.x = -Mathf.Abs(dir.x);
									}

									// Moves left by either the overlap or the room to the left
									// border.
									resolvePosition.x -= dist;
									resolveDirection.y = -Mathf.Abs(dir.y);

									powerUpEventData.hitPad = true;
									powerUpEventData.padCollisionPointAndNormal.x = padXLeft;
									powerUpEventData.padCollisionPointAndNormal.y = padYDown;
									powerUpEventData.padCollisionPointAndNormal.z = -sqrtOfTwoHalfs;
									powerUpEventData.padCollisionPointAndNormal.w = -sqrtOfTwoHalfs;

									return true;
								}
							}
						}
					}

					// Intersections of the ball's path with the pad's sides, pushed out by the radius.
					float yOnULine = (padYUp + radius - intercept) / slope;
					// yOnULine and yOnDLine are the x values where the center's path meets padYUp
					// + radius and padYDown - radius. xOnULine and xOnDLine are the y values where
					// it meets padXRight + radius and padXLeft - radius. These are the center
					// positions at which the ball's edge touches each face.
					float yOnDLine = (padYDown - radius - intercept) / slope;
					float xOnULine = slope * (padXRight + radius) + intercept;
					float xOnDLine = slope * (padXLeft - radius) + intercept;

					// Compute intersection check flags
					bool intersectionsULine = yOnULine >= padXLeft && yOnULine <= padXRight;
					// A face counts only if its touch point lies within that face's span.
					// intersectionsLeft checks the right face and intersectionsRight the left
					// face.
					bool intersectionsDLine = yOnDLine >= padXLeft && yOnDLine <= padXRight;
					bool intersectionsLeft = xOnULine >= padYDown && xOnULine <= padYUp;
					bool intersectionsRight = xOnDLine >= padYDown && xOnDLine <= padYUp;

					// Flags for the ball crossing a side during this move
					bool ballOnUOuterUInner = pos.y - radius >= padYUp    && moveVec.y - radius <= padYUp;
					// Each flag means the ball's edge is outside a face at the start and at or
					// past it at the end, so that face is crossed during this step.
					bool ballOnDInnerDOuter = pos.y + radius <= padYDown  && moveVec.y + radius >= padYDown;
					bool ballOnLOuterRInner = pos.x - radius >= padXRight && moveVec.x - radius <= padXRight;
					bool ballOnRInnerLOuter = pos.x + radius <= padXLeft  && moveVec.x + radius >= padXLeft;

					// The top is checked only for a downward ball and the bottom only for an
					// upward one. A face hit returns at once, so the sides and corners are tried
					// only after these fail.
					if (dir.y < 0)
					{
						// Ball hits the top side of the pad.
						if (ballOnUOuterUInner && intersectionsULine)
						{
							// Distance to the center at the touch. The new direction depends on
							// where along the pad the touch falls. Example: pad center 0,
							// extents.x 2, touch at x = 1 and ReflectionSlope 1 give (0.5, 1)
							// normalized, about (0.447, 0.894).
							resolveMoveDistance = (pos - new Vector2(yOnULine, padYUp + radius)).magnitude;
							resolveDirection = GetPadReflection(yOnULine - padCenter.x, padExtents.x, pad.ReflectionSlope);

							powerUpEventData.hitPad = true;
							// The reported contact x follows the incoming direction to the touch.
							powerUpEventData.padCollisionPointAndNormal.x = pos.x + dir.x * resolveMoveDistance;
							powerUpEventData.padCollisionPointAndNormal.y = padYUp;
							powerUpEventData.padCollisionPointAndNormal.z = 0F;
							powerUpEventData.padCollisionPointAndNormal.w = 1F;

							return false;
						}
					}
					else
					{
						// Ball hits the bottom side of the pad.
						if (ballOnDInnerDOuter && intersectionsDLine)
						{
							resolveMoveDistance = (pos - new Vector2(yOnDLine, padYDown - radius)).magnitude;
							// A bottom-face hit simply mirrors the y part.
							resolveDirection.y = -dir.y;

							powerUpEventData.hitPad = true;
							powerUpEventData.padCollisionPointAndNormal.x = pos.x + dir.x * resolveMoveDistance;
							powerUpEventData.padCollisionPointAndNormal.y = padYDown;
							powerUpEventData.padCollisionPointAndNormal.z = 0F;
							powerUpEventData.padCollisionPointAndNormal.w = -1F;

							return false;
						}
					}

					// The side faces are tried only after the top or bottom test failed.
					if (dir.x < 0)
					{
						// Ball hits the right side of the pad.
						if (ballOnLOuterRInner && intersectionsLeft)
						{
							resolveMoveDistance = (pos - new Vector2(padXRight + radius, xOnULine)).magnitude;
							// A side hit simply mirrors the x part and keeps y.
							resolveDirection.x = -dir.x;

							powerUpEventData.hitPad = true;
							powerUpEventData.padCollisionPointAndNormal.x = padXRight;
							powerUpEventData.padCollisionPointAndNormal.y = pos.y + dir.y * resolveMoveDistance;
							powerUpEventData.padCollisionPointAndNormal.z = 1F;
							powerUpEventData.padCollisionPointAndNormal.w = 0F;

							return false;
						}
					}
					else if (dir.x > 0 && ballOnRInnerLOuter && intersectionsRight)
					{
						// Ball hits the left side of the pad.
						resolveMoveDistance = (pos - new Vector2(padXLeft - radius, xOnDLine)).magnitude;
						resolveDirection.x = -dir.x;

						powerUpEventData.hitPad = true;
						powerUpEventData.padCollisionPointAndNormal.x = padXLeft;
						powerUpEventData.padCollisionPointAndNormal.y = pos.y + dir.y * resolveMoveDistance;
						powerUpEventData.padCollisionPointAndNormal.z = -1F;
						powerUpEventData.padCollisionPointAndNormal.w = 0F;

						return false;
					}

					// Corners of the pad
					Vector2 posToLeftLow = leftLow - pos;
					// Corner test, reached only when no face was hit: vectors from the center to
					// each corner, whose projections on the direction follow.
					Vector2 posToLeftHigh = leftHigh - pos;
					Vector2 posToRightLow = rightLow - pos;
					Vector2 posToRightHigh = rightHigh - pos;

					float dotLeftLow = posToLeftLow.x * dir.x + posToLeftLow.y * dir.y;
					float dotLeftHigh = posToLeftHigh.x * dir.x + posToLeftHigh.y * dir.y;
					float dotRightLow = posToRightLow.x * dir.x + posToRightLow.y * dir.y;
					float dotRightHigh = posToRightHigh.x * dir.x + posToRightHigh.y * dir.y;

					// Squared distances of the corners from the ball's path.
					float distSqrLeftLow = dotLeftLow > 0 ? posToLeftLow.x * posToLeftLow.x + posToLeftLow.y * posToLeftLow.y -
															dotLeftLow * dotLeftLow : float.MaxValue;
					// Squared distance of each corner from the center's path: squared length minus
					// squared projection. A corner behind the ball (projection not positive) gets
					// float.MaxValue.
					float distSqrLeftHigh = dotLeftHigh > 0 ? posToLeftHigh.x * posToLeftHigh.x + posToLeftHigh.y * posToLeftHigh.y -
															dotLeftHigh * dotLeftHigh : float.MaxValue;
					float distSqrRightLow = dotRightLow > 0 ? posToRightLow.x * posToRightLow.x + posToRightLow.y * posToRightLow.y -
															dotRightLow * dotRightLow : float.MaxValue;
					float distSqrRightHigh = dotRightHigh > 0 ? posToRightHigh.x * posToRightHigh.x + posToRightHigh.y * posToRightHigh.y -
															dotRightHigh * dotRightHigh : float.MaxValue;

					float r2 = radius * radius;

					// Find closest intersection.
					float distWallLeftLow = distSqrLeftLow <= r2 ? dotLeftLow : float.MaxValue;
					// Corners nearer to the path than the radius keep their projection as a sort
					// key. The smallest key picks the corner, and the entry distance is computed
					// only for that corner.
					float distWallLeftHigh = distSqrLeftHigh <= r2 ? dotLeftHigh : float.MaxValue;
					float distWallRightLow = distSqrRightLow <= r2 ? dotRightLow : float.MaxValue;
					float distWallRightHigh = distSqrRightHigh <= r2 ? dotRightHigh : float.MaxValue;

					float minDistWall = Mathf.Min(distWallLeftLow, distWallLeftHigh, distWallRightLow, distWallRightHigh);

					// Check if at least one valid hit occurred.
					if (minDistWall < float.MaxValue)
					{
						float deltaToEventPoint;
						Vector2 collidingWall;
						// On a tie, the order top-left, bottom-left, top-right, bottom-right
						// decides.
						if (distWallLeftLow == minDistWall)
						{
							deltaToEventPoint = Mathf.Sqrt(r2 - distSqrLeftLow);
							collidingWall = leftLow;
						}
						else if (distWallLeftHigh == minDistWall)
						{
							deltaToEventPoint = Mathf.Sqrt(r2 - distSqrLeftHigh);
							collidingWall = leftHigh;
						}
						else if (distWallRightLow == minDistWall)
						{
							deltaToEventPoint = Mathf.Sqrt(r2 - distSqrRightLow);
							collidingWall = rightLow;
						}
						else
						{
							deltaToEventPoint = Mathf.Sqrt(r2 - distSqrRightHigh);
							collidingWall = rightHigh;
						}

						// Entry distance is the projection minus the half chord. Example: center
						// (0, 0), direction (1, 0), corner (3, 0.4), radius 0.5: projection 3,
						// squared offset 0.16, half chord 0.3, so the ball touches after 2.7.
						minDistWall -= deltaToEventPoint;
						
						// Check if collision has occurred
						if (minDistWall < moveDistance && minDistWall >= 0F)
						{
							// A hit counts only within this step's move and not behind the start;
							// the position is then moved to the touch.
							resolveMoveDistance = minDistWall;
							resolvePosition = pos + dir * minDistWall;

							// The top corners bounce like the pad's ends through GetPadReflection.
							// The bottom corners use a mirror reflection about the line from the
							// corner to the touching center.
							if (collidingWall == leftLow)
							{
								resolveDirection = GetPadReflection(-1F, 1F, pad.ReflectionSlope);

								powerUpEventData.hitPad = true;
								powerUpEventData.padCollisionPointAndNormal.x = padXLeft;
								powerUpEventData.padCollisionPointAndNormal.y = padYUp;
								powerUpEventData.padCollisionPointAndNormal.z = -sqrtOfTwoHalfs;
								powerUpEventData.padCollisionPointAndNormal.w = sqrtOfTwoHalfs;
							}
							else if (collidingWall == rightLow)
							{
								resolveDirection = GetPadReflection(1F, 1F, pad.ReflectionSlope);

								powerUpEventData.hitPad = true;
								powerUpEventData.padCollisionPointAndNormal.x = padXRight;
								powerUpEventData.padCollisionPointAndNormal.y = padYUp;
								powerUpEventData.padCollisionPointAndNormal.z = sqrtOfTwoHalfs;
								powerUpEventData.padCollisionPointAndNormal.w = sqrtOfTwoHalfs;
							}
							else
							{
								// The normal runs from the corner to the touching center.
								resolveDirection = Vector2.Reflect(dir, (resolvePosition - collidingWall).normalized);

								powerUpEventData.hitPad = true;
								if (collidingWall == leftHigh)
								{
									powerUpEventData.padCollisionPointAndNormal.x = padXLeft;
									powerUpEventData.padCollisionPointAndNormal.y = padYDown;
									powerUpEventData.padCollisionPointAndNormal.z = -sqrtOfTwoHalfs;
									powerUpEventData.padCollisionPointAndNormal.w = -sqrtOfTwoHalfs;
								}
								else // rightHigh
								{
									powerUpEventData.padCollisionPointAndNormal.x = padXRight;
									powerUpEventData.padCollisionPointAndNormal.y = padYDown;
									powerUpEventData.padCollisionPointAndNormal.z = sqrtOfTwoHalfs;
									powerUpEventData.padCollisionPointAndNormal.w = -sqrtOfTwoHalfs;
								}
							}
						}
					}
				}
			}

			// Also reached after a corner hit, which leaves hitPad, resolveMoveDistance,
			// resolvePosition and resolveDirection set.
			return false;
		}
		
		//---------------------------------------------------------------------------
		// Returns how far the bricks moving down push the top side of the ball in one column.
		private static float ResolveCollision_MovingBricks_TopSideOfBall(Vector2 brickHalfSize, Vector2 startingPoint, int columnOffset,
															Vector4 brickSizeAndOffset, Brick[] bricks, List<Brick>[] movingBricks,
															float brickLeftOffset, float brickBottomOffset, Vector2 bricksMoveDistance,
															float distanceToCollision, out int columnIndex)
		{
			// calculatedVar starts at the running result, so a column without bricks returns
			// distanceToCollision unchanged.
			float calculatedVar = distanceToCollision;

			// Grid cells are indexed row * 8 + column: 8 columns counted rightwards from
			// brickLeftOffset and 14 rows counted downward, with row i's bottom edge at
			// brickBottomOffset - i * height. A columnOffset of -1 lets the caller sample a column
			// boundary and test the column to its left.
			int startingPointXColumnIndex = Mathf.FloorToInt((startingPoint.x - brickLeftOffset) / brickSizeAndOffset.x);
			columnIndex = startingPointXColumnIndex + columnOffset;

			// A column outside 0..7 tests nothing and returns the running value.
			if (columnIndex >= 0 && columnIndex < 8)
			{
				// Rows passed by the bricks during their move.
				int startingPointYRowIndex		= Mathf.FloorToInt(1F + (brickBottomOffset - startingPoint.y - bricksMoveDistance.y) / brickSizeAndOffset.y);
				// Row of the point shifted by bricksMoveDistance.y (below startingPoint for a
				// downward move) and row of startingPoint itself; the loop walks upward from the
				// first to the second. Example: height 1, brickBottomOffset 10, point 8.3 and move
				// -0.5 give rows 3 and 2.
				int startingPointYRowIndexPost	= Mathf.FloorToInt(1F + (brickBottomOffset - startingPoint.y) / brickSizeAndOffset.y);

				// Skipped unless the range reaches the grid; after this check both ends are
				// clamped to 0..13.
				if (startingPointYRowIndex >= 0 && startingPointYRowIndexPost < 14)
				{
					startingPointYRowIndex = Mathf.Clamp(startingPointYRowIndex, 0, 13);
					startingPointYRowIndexPost = Mathf.Clamp(startingPointYRowIndexPost, 0, 13);

					for (int i = startingPointYRowIndex; i >= startingPointYRowIndexPost; i--)
					{
						int indexToArray = i * 8 + columnIndex;

						Brick brick = bricks[indexToArray];

						bool intersection = false;

						// A static solid brick sets the value to its bottom edge minus the point,
						// which is negative when the top of the ball reaches into it. In the
						// example, with row 3 empty, a brick in row 2 gives 8 - 8.3 = -0.3, a push
						// of 0.3.
						if (brick != null && brick.IsSolidState() && !brick.IsMovingBrick)
						{
							float brickToCheck = brickBottomOffset - i * brickSizeAndOffset.y;

							calculatedVar = brickToCheck - startingPoint.y;
							intersection = true;
						}

						// Moving bricks in the same cell count only if their current x span covers
						// the point and they reach deeper (more negative) than the value so far.
						List<Brick> movingBricksInSamePosition = movingBricks[indexToArray];
						for (int j = 0, size = movingBricksInSamePosition.Count; j < size; j++)
						{
							brick = movingBricksInSamePosition[j];
							if (brick.IsSolidState())
							{
								float brickPosition = brick.transform.position.x;
								float brickLeft		= brickPosition - brickHalfSize.x;
								float brickRight	= brickPosition + brickHalfSize.x;

								if (startingPoint.x >= brickLeft && startingPoint.x <= brickRight)
								{
									float brickToCheck = brickBottomOffset - i * brickSizeAndOffset.y;

									float dist = brickToCheck - startingPoint.y;

									if (dist < calculatedVar)
									{
										calculatedVar = dist;
										intersection = true;
									}
								}
							}
						}
						// The first row with any hit ends the scan.
						if(intersection)
						{
							break;
						}
					}
				}
			}

			// The sign is dropped so the depth becomes a positive push, and the larger of it and
			// distanceToCollision is kept, so repeated calls yield the maximum over all sampled
			// columns.
			calculatedVar = Mathf.Abs(calculatedVar);
			return calculatedVar > distanceToCollision ? calculatedVar : distanceToCollision;
		}

		//---------------------------------------------------------------------------
		// Returns how far the bricks moving up push the bottom side of the ball in one column.
		private static float ResolveCollision_MovingBricks_BottomSideOfBall(Vector2 brickHalfSize, Vector2 startingPoint, int columnOffset,
															Vector4 brickSizeAndOffset, Brick[] bricks, List<Brick>[] movingBricks,
															float brickLeftOffset, float brickBottomOffset, Vector2 bricksMoveDistance,
															float distanceToCollision, out int columnIndex)
		{
			// Mirror of the top-side helper for bricks moving up, sampling a point on the ball's
			// bottom.
			float calculatedVar = distanceToCollision;
			
			int startingPointXColumnIndex = Mathf.FloorToInt((startingPoint.x - brickLeftOffset) / brickSizeAndOffset.x);
			columnIndex = startingPointXColumnIndex + columnOffset;

			if (columnIndex >= 0 && columnIndex < 8)
			{
				// The top edge of row i is brickBottomOffsetWithRadius - i * height.
				float brickBottomOffsetWithRadius = brickBottomOffset + brickSizeAndOffset.y;
				int startingPointYRowIndex		= Mathf.FloorToInt(1F + (brickBottomOffset - startingPoint.y) / brickSizeAndOffset.y);
				// Row of startingPoint and row of the point shifted against the move (below it for
				// an upward move); the loop walks downward from the first to the second.
				int startingPointYRowIndexPost	= Mathf.FloorToInt(1F + (brickBottomOffset - startingPoint.y + bricksMoveDistance.y) / brickSizeAndOffset.y);

				if (startingPointYRowIndexPost >= 0 && startingPointYRowIndex < 14)
				{
					startingPointYRowIndex = Mathf.Clamp(startingPointYRowIndex, 0, 13);
					startingPointYRowIndexPost = Mathf.Clamp(startingPointYRowIndexPost, 0, 13);

					for (int i = startingPointYRowIndex; i <= startingPointYRowIndexPost; i++)
					{
						int indexToArray = i * 8 + columnIndex;

						Brick brick = bricks[indexToArray];

						bool intersection = false;

						if (brick != null && brick.IsSolidState() && !brick.IsMovingBrick)
						{
							// The overlap is the brick's top edge minus the bottom point, positive
							// when that edge is above the point.
							float brickBottom = brickBottomOffsetWithRadius - i * brickSizeAndOffset.y;

							calculatedVar = brickBottom - startingPoint.y;
							intersection = true;
						}

						List<Brick> movingBricksInSamePosition = movingBricks[indexToArray];
						for (int j = 0, size = movingBricksInSamePosition.Count; j < size; j++)
						{
							brick = movingBricksInSamePosition[j];
							if (brick.IsSolidState())
							{
								float brickPosition = brick.transform.position.x;
								float brickLeft		= brickPosition - brickHalfSize.x;
								float brickRight	= brickPosition + brickHalfSize.x;

								if (startingPoint.x >= brickLeft && startingPoint.x <= brickRight)
								{
									float brickBottom = brickBottomOffsetWithRadius - i * brickSizeAndOffset.y;

									float dist = brickBottom - startingPoint.y;
									// Moving bricks replace the value only with a deeper, larger
									// overlap.
									if (dist > calculatedVar)
									{
										calculatedVar = dist;
										intersection = true;
									}
								}
							}
						}
						if(intersection)
						{
							break;
						}
					}
				}
			}

			// Same final step as the top-side helper: a positive push, with the maximum kept
			// across calls.
			calculatedVar = Mathf.Abs(calculatedVar);
			return calculatedVar > distanceToCollision ? calculatedVar : distanceToCollision;
		}

		//---------------------------------------------------------------------------
		public static bool ResolveCollision_MovingBricks_StandardGrid(Level level, Ball ball, out Vector2 resolvePosition)
		{
			// Pushes the ball out of bricks that moved vertically this frame. Returns true with a
			// corrected resolvePosition, or false with the current position.
			BrickPool brickPool = BrickPool.Instance;
			// Only the y part of the pool's MoveVector is used, and the grid origin below includes
			// the pool's current y, so rows are tested where they now are.
			Vector2 brickPoolMoveVector = brickPool.MoveVector;

			// Only the vertical movement of the bricks pushes the ball.
			if (brickPoolMoveVector.y != 0)
			{
				Vector4 brickSizeAndOffset = level.BrickSizeAndOffset;
				brickSizeAndOffset.w += brickPool.transform.position.y;

				Brick[] bricks = level.Bricks;

				Vector2 pos = ball.transform.position;
				float rad = ball.Radius;
				float r2 = rad * rad;			// r square value

				resolvePosition = pos;

				// Calculate box size and offsets
				Vector2 brickHalfSize	= new Vector2(brickSizeAndOffset.x / 2F, brickSizeAndOffset.y / 2F);
				// z and w minus half a brick give the left edge of column 0 and the bottom edge of
				// row 0, the origins of the index formulas.
				float brickLeftOffset	= brickSizeAndOffset.z - brickHalfSize.x;
				float brickBottomOffset = brickSizeAndOffset.w - brickHalfSize.y;

				Vector2 startingPoint	= pos;
				float collisionDistance = 0;

				// #1. TOP CHECK
				if (brickPoolMoveVector.y < 0F)
				{
					// Bricks moving down can only hit the ball's top, so its top point is sampled
					// first, in the center's column.
					startingPoint.y += rad;

					// Column of the ball's center
					collisionDistance = ResolveCollision_MovingBricks_TopSideOfBall(brickHalfSize, startingPoint, 0, brickSizeAndOffset, bricks, 
																					level.MovingBricks, brickLeftOffset, brickBottomOffset, brickPoolMoveVector, 
																					collisionDistance, out int currentColumnIndex);
					// Left edge of the center's column, and the next column boundary to its right.
					float currentColumnIndexToX = brickLeftOffset + currentColumnIndex * brickSizeAndOffset.x;
					float nextColumnIndexToX = currentColumnIndexToX + brickSizeAndOffset.x;

					// Columns to the left, checked at the points of the circle on their edges.
					while (pos.x - currentColumnIndexToX < rad)
					{
						// Each column boundary within one radius of the center is sampled where
						// the circle's outline crosses it. Example: width 1, left offset 0, center
						// x 2.3, radius 0.5: the boundary at 2.0 is 0.3 away and is sampled 0.4
						// above the center; the boundaries at 1.0 and 3.0 are too far.
						float xDelta		= currentColumnIndexToX - pos.x;
						startingPoint.x		= currentColumnIndexToX;
						startingPoint.y		= pos.y + Mathf.Sqrt(r2 - xDelta * xDelta);

						// -1 selects the column left of the boundary, because flooring a
						// boundary's x gives the column to its right; in the example that is
						// column 1.
						collisionDistance = ResolveCollision_MovingBricks_TopSideOfBall(brickHalfSize, startingPoint, -1, brickSizeAndOffset, bricks, 
																						level.MovingBricks, brickLeftOffset, brickBottomOffset, brickPoolMoveVector, 
																						collisionDistance, out _);

						currentColumnIndexToX -= brickSizeAndOffset.x;
					}

					// Columns to the right
					while (nextColumnIndexToX - pos.x < rad)
					{
						float xDelta		= nextColumnIndexToX - pos.x;
						startingPoint.x		= nextColumnIndexToX;
						startingPoint.y		= pos.y + Mathf.Sqrt(r2 - xDelta * xDelta);
						
						// An offset of 0 keeps the column right of this boundary.
						collisionDistance = ResolveCollision_MovingBricks_TopSideOfBall(brickHalfSize, startingPoint, 0, brickSizeAndOffset, bricks, 
																						level.MovingBricks, brickLeftOffset, brickBottomOffset, brickPoolMoveVector, 
																						collisionDistance, out _);

						nextColumnIndexToX += brickSizeAndOffset.x;
					}

					// Check for push
					if (collisionDistance > 0F)
					{
						// The push never exceeds the bricks' own move this frame, plus the
						// tolerance, and moves the ball down.
						collisionDistance = Mathf.Min(collisionDistance, -brickPoolMoveVector.y);
						resolvePosition.y -= collisionDistance + NUMERIC_ERROR_TOLERANCE;
						return true;
					}
				}

				// #2. BOTTOM CHECK
				else
				{
					// Bricks moving up can only hit the ball's bottom; same sampling, with outline
					// points below the center.
					startingPoint.y -= rad;

					// Column of the ball's center
					collisionDistance = ResolveCollision_MovingBricks_BottomSideOfBall(brickHalfSize, startingPoint, 0, brickSizeAndOffset, bricks,
																						level.MovingBricks, brickLeftOffset, brickBottomOffset, brickPoolMoveVector, 
																						collisionDistance, out int currentColumnIndex);
					float currentColumnIndexToX = brickLeftOffset + currentColumnIndex * brickSizeAndOffset.x;
					float nextColumnIndexToX = currentColumnIndexToX + brickSizeAndOffset.x;

					// Columns to the left, checked at the points of the circle on their edges.
					while (pos.x - currentColumnIndexToX < rad)
					{
						float xDelta		= currentColumnIndexToX - pos.x;
						startingPoint.x		= currentColumnIndexToX;
						startingPoint.y		= pos.y - Mathf.Sqrt(r2 - xDelta * xDelta);
						
						collisionDistance = ResolveCollision_MovingBricks_BottomSideOfBall(brickHalfSize, startingPoint, -1, brickSizeAndOffset, bricks,
																							level.MovingBricks, brickLeftOffset, brickBottomOffset, brickPoolMoveVector, 
																							collisionDistance, out _);

						currentColumnIndexToX -= brickSizeAndOffset.x;
					}

					// Columns to the right
					while (nextColumnIndexToX - pos.x < rad)
					{
						float xDelta		= nextColumnIndexToX - pos.x;
						startingPoint.x		= nextColumnIndexToX;
						startingPoint.y		= pos.y - Mathf.Sqrt(r2 - xDelta * xDelta);

						collisionDistance = ResolveCollision_MovingBricks_BottomSideOfBall(brickHalfSize, startingPoint, 0, brickSizeAndOffset, bricks,
																							level.MovingBricks, brickLeftOffset, brickBottomOffset, brickPoolMoveVector, 
																							collisionDistance, out _);
						
						nextColumnIndexToX += brickSizeAndOffset.x;
					}

					// Check for push
					if (collisionDistance > 0F)
					{
						// Capped by the upward move, and the ball is raised.
						collisionDistance = Mathf.Min(collisionDistance, brickPoolMoveVector.y);
						resolvePosition.y += collisionDistance + NUMERIC_ERROR_TOLERANCE;
						return true;
					}
				}
			}
			else
			{
				// No vertical brick movement, so there is nothing to push and the position is
				// unchanged.
				Vector2 pos = ball.transform.position;
				resolvePosition = pos;
			}

			return false;
		}

		//---------------------------------------------------------------------------
		public static bool ResolveCollision_Bricks_StandardGrid(Level level, Ball ball, float moveDistance,
																out Vector2 resolveDirection, out float resolveMoveDistance,
																PowerUpEventData powerUpEventData, out bool retainDirection)
		{
			// Swept search for the nearest brick the ball would hit within moveDistance:
			// horizontal faces first, then vertical faces, then grid and moving-brick corners.
			// Each test compares with the distance kept so far, so a later phase replaces a hit
			// only when it is at least as near, and the last accepted hit sets resolveDirection
			// and the event's point and normal.
			Vector4 brickSizeAndOffset = level.BrickSizeAndOffset;
			// The grid origin follows the brick pool's current y.
			brickSizeAndOffset.w += BrickPool.Instance.transform.position.y;

			Brick[] bricks = level.Bricks;
			List<Brick>[] movingBricks = level.MovingBricks;

			Vector2 pos = ball.transform.position;
			Vector2 dir = ball.Direction;
			float radius = ball.Radius;
			Brick collidingBrick = null;

			resolveDirection = dir;
			resolveMoveDistance = moveDistance;

			// A zero x direction is replaced locally by 0.001 so the slope is finite;
			// resolveDirection keeps the original direction.
			if (dir.x == 0)
			{
				dir.x = NUMERIC_ERROR_TOLERANCE;
				dir.y = Mathf.Sqrt(1F - dir.x * dir.x);
			}

			// End point of the center if the whole move were taken.
			Vector2 moveVec = pos + dir * moveDistance;

			// Calculate box size and offsets
			Vector2 brickHalfSize	= new Vector2(brickSizeAndOffset.x / 2F, brickSizeAndOffset.y / 2F);
			float brickBottomOffset = brickSizeAndOffset.w - brickHalfSize.y;
			float brickLeftOffset	= brickSizeAndOffset.z - brickHalfSize.x;
			// brickTopOffset lies one row height below the bottom edge of row 13. A ball whose top
			// stays below it at both ends of the move skips all brick tests.
			float brickTopOffset	= brickBottomOffset - 14 * brickSizeAndOffset.y;

			bool isColliding = pos.y + radius >= brickTopOffset || moveVec.y + radius >= brickTopOffset;
			if (isColliding)
			{
				float slope = dir.y / dir.x;
				// Same line as slope; slope is reused later by the corner phase.
				float intercept = pos.y - (dir.y / dir.x) * pos.x;
				Vector2 pointOnCircle;

				//----------------------------------
				// Horizontal sides of the bricks
				if (dir.y > 0)
				{
					// Upward: the ball's top edge is scanned from its start height to its end
					// height, one row height at a time.
					float highOffset	= pos.y + radius;
					float lowOffset		= moveVec.y + radius;

					for (float scanY = highOffset; scanY <= lowOffset; )
					{
						// rowIndex is the row whose bottom edge, brickY, is the first row bottom
						// at or above scanY.
						int rowIndex = Mathf.FloorToInt((brickBottomOffset - scanY) / brickSizeAndOffset.y);
						if (rowIndex >= 0 && rowIndex < 14)
						{
							float brickY = brickBottomOffset - rowIndex * brickSizeAndOffset.y;
							// x is the center's x when the ball's top reaches brickY; the cell
							// tested is the one in that center's column.
							float x = (brickY - radius - intercept) / (dir.y / dir.x);
							int columnIndex = Mathf.FloorToInt((x - brickLeftOffset) / brickSizeAndOffset.x);

							// Check if solid brick can be found
							if (columnIndex >= 0 && columnIndex < 8)
							{
								int brickIndex = rowIndex * 8 + columnIndex;
								Brick brick = bricks[brickIndex];

								// No need to calculate the distance if there is no brick or the brick is moving.
								if (brick != null && !brick.IsMovingBrick && brick.IsSolidState())
								{
									// Length of the path from the start to the center at that
									// moment.
									float distToBrickLeft	= pos.x - x;
									float distToBrickDown   = highOffset - brickY;
									float dist = Mathf.Sqrt(distToBrickLeft * distToBrickLeft + 
															distToBrickDown * distToBrickDown);

									if (dist <= resolveMoveDistance)
									{
										resolveMoveDistance = dist;

										collidingBrick		= bricks[brickIndex];
										resolveDirection.x	= dir.x;
										resolveDirection.y	= -dir.y;

										pointOnCircle = pos + dir * resolveMoveDistance;
										powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x;
										powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y + radius;
										powerUpEventData.brickCollisionPointAndNormal.z = 0;
										powerUpEventData.brickCollisionPointAndNormal.w = -1F;

										if (ball.ActivePowerUp != null)
										{
											powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
										}
										// This break leaves the row scan, so the first static face
										// hit ends the upward face search, and moving bricks in
										// that cell are not tested.
										break;
									}
								}

								// Moving bricks calculations
								if (movingBricks[brickIndex].Count > 0)
								{
									// Moving bricks listed in this cell count only if their
									// current x span contains the center's x.
									List<Brick> movingBricksInSamePosition = movingBricks[brickIndex];
									for (int j = 0, size = movingBricksInSamePosition.Count; j < size; j++)
									{
										brick = movingBricksInSamePosition[j];
										if (brick.IsSolidState())
										{
											float brickPosition = brick.transform.position.x;
											bool acceptX = x >= brickPosition - brickHalfSize.x &&
														x <= brickPosition + brickHalfSize.x;
											if (acceptX)
											{
												float distToBrickLeft	= pos.x - x;
												float distToBrickDown   = highOffset - brickY;
												float dist = Mathf.Sqrt(distToBrickLeft * distToBrickLeft + 
																		distToBrickDown * distToBrickDown);

												if (dist <= resolveMoveDistance)
												{
													resolveMoveDistance = dist;

													collidingBrick		= brick;
													resolveDirection.x	= dir.x;
													resolveDirection.y	= -dir.y;

													pointOnCircle = pos + dir * resolveMoveDistance;
													powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x;
													powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y + radius;
													powerUpEventData.brickCollisionPointAndNormal.z = 0;
													powerUpEventData.brickCollisionPointAndNormal.w = -1F;

													if (ball.ActivePowerUp != null)
													{
														powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
													}
													// This break ends only the list; the scan goes on to
													// later rows, which lie farther along the path.
													break;
												}
											}
										}
									}
								}
							}
						}

						scanY += brickSizeAndOffset.y;
					}
				}
				else
				{
					// Downward: the ball's bottom edge is scanned, stepping down one row height at
					// a time.
					float highOffset	= pos.y - radius;
					float lowOffset     = moveVec.y - radius;

					for (float scanY = highOffset; scanY >= lowOffset; )
					{
						// rowIndex is the row below the one containing scanY, and brickY is its
						// top edge, the first row top at or below scanY.
						int rowIndex = Mathf.FloorToInt((brickBottomOffset + brickSizeAndOffset.y - scanY) / brickSizeAndOffset.y) + 1;
						if (rowIndex >= 0 && rowIndex < 14)
						{
							float brickY = brickBottomOffset + brickSizeAndOffset.y - rowIndex * brickSizeAndOffset.y;
							// x is the center's x when the ball's bottom reaches brickY.
							float x = (brickY + radius - intercept) / (dir.y / dir.x);
							int columnIndex = Mathf.FloorToInt((x - brickLeftOffset) / brickSizeAndOffset.x);

							// Check if solid brick can be found
							if (columnIndex >= 0 && columnIndex < 8)
							{
								int brickIndex = rowIndex * 8 + columnIndex;
								Brick brick = bricks[brickIndex];

								// No need to calculate the distance if there is no brick or the brick is moving.
								if (brick != null && !brick.IsMovingBrick && brick.IsSolidState())
								{
									float distToBrickLeft	= pos.x - x;
									float distToBrickUp		= highOffset - brickY;
									float dist = Mathf.Sqrt(distToBrickLeft * distToBrickLeft + 
															distToBrickUp * distToBrickUp);

									if (dist <= resolveMoveDistance)
									{
										resolveMoveDistance = dist;

										collidingBrick		= bricks[brickIndex];
										resolveDirection.x	= dir.x;
										resolveDirection.y	= -dir.y;

										pointOnCircle = pos + dir * resolveMoveDistance;
										powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x;
										powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y - radius;
										powerUpEventData.brickCollisionPointAndNormal.z = 0;
										// Normal (0, 1): the ball hit the top face of a brick
										// below it.
										powerUpEventData.brickCollisionPointAndNormal.w = 1F;

										if (ball.ActivePowerUp != null)
										{
											powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
										}
										break;
									}
								}

								// Moving bricks calculations
								if (movingBricks[brickIndex].Count > 0)
								{
									List<Brick> movingBricksInSamePosition = movingBricks[brickIndex];
									for (int j = 0, size = movingBricksInSamePosition.Count; j < size; j++)
									{
										brick = movingBricksInSamePosition[j];
										if (brick.IsSolidState())
										{
											float brickPosition = brick.transform.position.x;
											bool acceptX = x >= brickPosition - brickHalfSize.x &&
														x <= brickPosition + brickHalfSize.x;
											if (acceptX)
											{
												float distToBrickLeft	= pos.x - x;
												float distToBrickUp		= highOffset - brickY;
												float dist = Mathf.Sqrt(distToBrickLeft * distToBrickLeft + 
																		distToBrickUp * distToBrickUp);

												if (dist <= resolveMoveDistance)
												{
													resolveMoveDistance = dist;

													collidingBrick		= brick;
													resolveDirection.x	= dir.x;
													resolveDirection.y	= -dir.y;

													pointOnCircle = pos + dir * resolveMoveDistance;
													powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x;
													powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y - radius;
													powerUpEventData.brickCollisionPointAndNormal.z = 0;
													powerUpEventData.brickCollisionPointAndNormal.w = 1F;

													if (ball.ActivePowerUp != null)
													{
														powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
													}
													break;
												}
											}
										}
									}
								}
							}
						}

						scanY -= brickSizeAndOffset.y;
					}
				}

				// Clear checked indexes for X planar check algorithm.
				List<int> movingBricksIndexLeftRightChecked = ball.MovingBrickIndexLeftRightChecked;
				// Emptied before the vertical-face phase. Bricks recorded in one column are
				// skipped in the neighbouring column of the same row, so a brick found in both
				// lists is tested once.
				movingBricksIndexLeftRightChecked.Clear();
				
				//----------------------------------
				// Vertical sides of the bricks
				if (dir.y > 0)
				{
					float highOffsetIterationCondition	= pos.y;
					// Upward: rows are scanned from the center's start height to one row past its
					// end height.
					float lowOffset						= moveVec.y + brickSizeAndOffset.y;

					for (float scanY = highOffsetIterationCondition; scanY <= lowOffset; )
					{
						// Last iteration handling
						if (scanY > moveVec.y)
						{
							// Once the scan passes the end height, it is pulled back to exactly
							// that height for one last row, and lowOffset is set below it so the
							// loop stops after this pass.
							scanY = moveVec.y;
							lowOffset = scanY - 1;
						}

						// Row containing scanY; brickY is its bottom edge.
						int rowIndex = Mathf.FloorToInt((brickBottomOffset - scanY) / brickSizeAndOffset.y) + 1;
						if (rowIndex >= 0 && rowIndex < 14)
						{
							float brickY = brickBottomOffset - rowIndex * brickSizeAndOffset.y;

							if (dir.x > 0)
							{
								// Rightward: the ball's right edge when the center is at the row's
								// bottom edge. Its column is searched for moving bricks, then the
								// next column for moving bricks not yet seen and for the static
								// brick.
								float x = (brickY - intercept) / (dir.y / dir.x) + radius;
								int columnIndex = Mathf.FloorToInt((x - brickLeftOffset) / brickSizeAndOffset.x);

								// LEFT PART 
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState())
											{
												// Store brick for indexes checking preventions
												movingBricksIndexLeftRightChecked.Add(brick.BrickIndex);

												// Left face of the moving brick. brickRealY is the
												// center's height when the ball's right edge touches
												// that face, and it is accepted only inside this
												// row's span.
												float brickPosition		= brick.transform.position.x - brickHalfSize.x;
												float distToBrick		= pos.x + radius - brickPosition;

												float brickRealY		= (brickPosition - radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													// Path length from the start to that touching
													// center.
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x + radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = -1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														// Ends this list only; the static brick and later
														// rows are still tested.
														break;
													}
												}
											}
										}
									}
								}

								// RIGHT PART 
								columnIndex += 1;
								// Next column to the right; moving bricks already tested in the
								// previous column are skipped by their BrickIndex.
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState() && !movingBricksIndexLeftRightChecked.Contains(brick.BrickIndex))
											{
												float brickPosition		= brick.transform.position.x - brickHalfSize.x;
												float distToBrick		= pos.x + radius - brickPosition;

												float brickRealY		= (brickPosition - radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x + radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = -1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}

									// Normal bricks calculations
									{
										// The static brick in this cell is tested against its left
										// face with the same distance formula; its break leaves
										// the whole row scan.
										Brick brick = bricks[brickIndex];
										if (brick != null && brick.IsSolidState())
										{
											float brickPosition		= brick.transform.position.x - brickHalfSize.x;
											float distToBrick		= pos.x + radius - brickPosition;

											float brickRealY		= (brickPosition - radius) * (dir.y / dir.x) + intercept;
											float dist				= Mathf.Sqrt(distToBrick * distToBrick + 
																					(pos.y - brickRealY) * (pos.y - brickRealY));

											if (dist <= resolveMoveDistance)
											{
												resolveMoveDistance = dist;

												collidingBrick		= brick;
												resolveDirection.x	= -dir.x;
												resolveDirection.y	= dir.y;

												pointOnCircle = pos + dir * resolveMoveDistance;
												powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x + radius;
												powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
												powerUpEventData.brickCollisionPointAndNormal.z = -1F;
												powerUpEventData.brickCollisionPointAndNormal.w = 0F;

												if (ball.ActivePowerUp != null)
												{
													powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
												}
												break;
											}
										}
									}
								}
							}
							else
							{
								// Leftward mirror: the ball's left edge, searching its own column
								// first and then the column to the left.
								float x = (brickY - intercept) / (dir.y / dir.x) - radius;
								int columnIndex = Mathf.FloorToInt((x - brickLeftOffset) / brickSizeAndOffset.x);

								// RIGHT PART 
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState())
											{
												// Store brick for indexes checking preventions
												movingBricksIndexLeftRightChecked.Add(brick.BrickIndex);

												// Right face of the moving brick; the touching
												// center lies one radius to its right.
												float brickPosition		= brick.transform.position.x + brickHalfSize.x;
												float distToBrick		= pos.x - radius - brickPosition;

												float brickRealY		= (brickPosition + radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = 1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}
								}

								// LEFT PART 
								columnIndex -= 1;
								// Column to the left, skipping moving bricks already seen in the
								// previous column.
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState() && !movingBricksIndexLeftRightChecked.Contains(brick.BrickIndex))
											{
												float brickPosition		= brick.transform.position.x + brickHalfSize.x;
												float distToBrick		= pos.x - radius - brickPosition;

												float brickRealY		= (brickPosition + radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = 1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}

									// Normal bricks calculations
									{
										Brick brick = bricks[brickIndex];
										if (brick != null && brick.IsSolidState())
										{
											float brickPosition		= brick.transform.position.x + brickHalfSize.x;
											float distToBrick		= pos.x - radius - brickPosition;

											float brickRealY		= (brickPosition + radius) * (dir.y / dir.x) + intercept;
											float dist				= Mathf.Sqrt(distToBrick * distToBrick + 
																					(pos.y - brickRealY) * (pos.y - brickRealY));

											if (dist <= resolveMoveDistance)
											{
												resolveMoveDistance = dist;

												collidingBrick		= brick;
												resolveDirection.x	= -dir.x;
												resolveDirection.y	= dir.y;

												pointOnCircle = pos + dir * resolveMoveDistance;
												powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - radius;
												powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
												powerUpEventData.brickCollisionPointAndNormal.z = 1F;
												powerUpEventData.brickCollisionPointAndNormal.w = 0F;

												if (ball.ActivePowerUp != null)
												{
													powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
												}
												break;
											}
										}
									}
								}
							}
						}

						scanY += brickSizeAndOffset.y;
					}
				}
				else
				{
					float highOffsetIterationCondition	= pos.y;
					// Downward: rows are scanned from the start height to one row below the end
					// height.
					float lowOffset						= moveVec.y - brickSizeAndOffset.y;

					for (float scanY = highOffsetIterationCondition; scanY >= lowOffset; )
					{
						// Last iteration handling
						if (scanY < moveVec.y)
						{
							// Mirror of the last-row handling: clamp to the end height and stop
							// after this pass.
							scanY = moveVec.y;
							lowOffset = scanY + 1;
						}

						// CeilToInt gives the row containing scanY, and brickY is its bottom edge.
						// The x tests below use its top edge, brickY + height, where a falling
						// ball enters the row.
						int rowIndex = Mathf.CeilToInt((brickBottomOffset - scanY) / brickSizeAndOffset.y);
						if (rowIndex >= 0 && rowIndex < 14)
						{
							float brickY = brickBottomOffset - rowIndex * brickSizeAndOffset.y;

							if (dir.x > 0)
							{
								// Right edge of the ball when its center is at the row's top edge.
								float x = (brickY + brickSizeAndOffset.y- intercept) / (dir.y / dir.x) + radius;
								int columnIndex = Mathf.FloorToInt((x - brickLeftOffset) / brickSizeAndOffset.x);

								// LEFT PART 
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState())
											{
												// Store brick for indexes checking preventions
												movingBricksIndexLeftRightChecked.Add(brick.BrickIndex);

												float brickPosition		= brick.transform.position.x - brickHalfSize.x;
												float distToBrick		= pos.x + radius - brickPosition;

												float brickRealY		= (brickPosition - radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x + radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = -1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}
								}

								// RIGHT PART 
								columnIndex += 1;
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState() && !movingBricksIndexLeftRightChecked.Contains(brick.BrickIndex))
											{
												float brickPosition		= brick.transform.position.x - brickHalfSize.x;
												float distToBrick		= pos.x + radius - brickPosition;

												float brickRealY		= (brickPosition - radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x + radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = -1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}

									// Normal bricks calculations
									{
										Brick brick = bricks[brickIndex];
										if (brick != null && brick.IsSolidState())
										{
											float brickPosition		= brick.transform.position.x - brickHalfSize.x;
											float distToBrick		= pos.x + radius - brickPosition;

											float brickRealY		= (brickPosition - radius) * (dir.y / dir.x) + intercept;
											float dist				= Mathf.Sqrt(distToBrick * distToBrick + 
																					(pos.y - brickRealY) * (pos.y - brickRealY));

											if (dist <= resolveMoveDistance)
											{
												resolveMoveDistance = dist;

												collidingBrick		= brick;
												resolveDirection.x	= -dir.x;
												resolveDirection.y	= dir.y;

												pointOnCircle = pos + dir * resolveMoveDistance;
												powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x + radius;
												powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
												powerUpEventData.brickCollisionPointAndNormal.z = -1F;
												powerUpEventData.brickCollisionPointAndNormal.w = 0F;

												if (ball.ActivePowerUp != null)
												{
													powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
												}
												break;
											}
										}
									}
								}
							}
							else
							{
								// Left edge of the ball when its center is at the row's top edge.
								float x = (brickY + brickSizeAndOffset.y - intercept) / (dir.y / dir.x) - radius;
								int columnIndex = Mathf.FloorToInt((x - brickLeftOffset) / brickSizeAndOffset.x);

								// RIGHT PART 
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1						= movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState())
											{
												// Store brick for indexes checking preventions
												movingBricksIndexLeftRightChecked.Add(brick.BrickIndex);

												float brickPosition		= brick.transform.position.x + brickHalfSize.x;
												float distToBrick		= pos.x - radius - brickPosition;

												float brickRealY		= (brickPosition + radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = 1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}
								}

								// LEFT PART 
								columnIndex -= 1;
								if (columnIndex >= 0 && columnIndex < 8)
								{
									int brickIndex = rowIndex * 8 + columnIndex;

									// Moving bricks calculations
									var movingBricksInSamePosition	= movingBricks[brickIndex];
									int size1 = movingBricksInSamePosition.Count;
									if (size1 > 0)
									{
										for (int j = 0; j < size1; j++)
										{
											Brick brick = movingBricksInSamePosition[j];
											if (brick.IsSolidState() && !movingBricksIndexLeftRightChecked.Contains(brick.BrickIndex))
											{
												float brickPosition		= brick.transform.position.x + brickHalfSize.x;
												float distToBrick		= pos.x - radius - brickPosition;

												float brickRealY		= (brickPosition + radius) * (dir.y / dir.x) + intercept;
												bool acceptLineY		= brickRealY >= brickY && brickRealY <= brickY + brickSizeAndOffset.y;

												if (acceptLineY)
												{
													float distToBrickCornerY	= pos.y - brickRealY;
													float dist					= Mathf.Sqrt(distToBrick * distToBrick + 
																							 distToBrickCornerY * distToBrickCornerY);

													if (dist >= 0 && dist <= resolveMoveDistance)
													{
														resolveMoveDistance = dist;

														collidingBrick		= brick;
														resolveDirection.x	= -dir.x;
														resolveDirection.y	= dir.y;

														pointOnCircle = pos + dir * resolveMoveDistance;
														powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - radius;
														powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
														powerUpEventData.brickCollisionPointAndNormal.z = 1F;
														powerUpEventData.brickCollisionPointAndNormal.w = 0F;

														if (ball.ActivePowerUp != null)
														{
															powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
														}
														break;
													}
												}
											}
										}
									}

									// Normal bricks calculations
									{
										Brick brick = bricks[brickIndex];
										if (brick != null && brick.IsSolidState())
										{
											float brickPosition		= brick.transform.position.x + brickHalfSize.x;
											float distToBrick		= pos.x - radius - brickPosition;

											float brickRealY		= (brickPosition + radius) * (dir.y / dir.x) + intercept;
											float dist				= Mathf.Sqrt(distToBrick * distToBrick + 
																					(pos.y - brickRealY) * (pos.y - brickRealY));

											if (dist <= resolveMoveDistance)
											{
												resolveMoveDistance = dist;

												collidingBrick		= brick;
												resolveDirection.x	= -dir.x;
												resolveDirection.y	= dir.y;

												pointOnCircle = pos + dir * resolveMoveDistance;
												powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - radius;
												powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y;
												powerUpEventData.brickCollisionPointAndNormal.z = 1F;
												powerUpEventData.brickCollisionPointAndNormal.w = 0F;

												if (ball.ActivePowerUp != null)
												{
													powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
												}
												break;
											}
										}
									}
								}
							}
						}

						scanY -= brickSizeAndOffset.y;
					}
				}

				//----------------------------------
				// Corners of the bricks
				List<int> movingBrickIndicesChecked = ball.MovingBrickIndexCornersChecked;
				// Emptied before the corner phase; IsCollidingWithMovingBrickCorner adds every
				// solid moving brick it tests.
				movingBrickIndicesChecked.Clear();

				// Lines along the ball's path through its two sides.
				Vector2 dirRight = new Vector2(dir.y * radius, -dir.x * radius);
				// Right-hand perpendicular of length radius. Lines through the center plus and
				// minus it, parallel to the path, bound the strip the ball sweeps.
				Vector2 rightCornerCircle = pos + dirRight;
				Vector2 leftCornerCircle = pos - dirRight;
				float rightCornerCirclePlaneIntercept = rightCornerCircle.y - slope * rightCornerCircle.x;
				float leftCornerCirclePlaneIntercept = leftCornerCircle.y - slope * leftCornerCircle.x;
				// Ordered so that leftCornerCirclePlaneIntercept is the larger intercept. A corner
				// lies in the strip when its own intercept on a line of this slope falls strictly
				// between the two.
				if (rightCornerCirclePlaneIntercept > leftCornerCirclePlaneIntercept)
				{
					float temp = leftCornerCirclePlaneIntercept;
					leftCornerCirclePlaneIntercept = rightCornerCirclePlaneIntercept;
					rightCornerCirclePlaneIntercept = temp;
				}

				// Box around the start and the nearest hit so far, grown by the radius; only grid
				// points inside it are tested.
				pointOnCircle = pos + dir * resolveMoveDistance;
				float minPosX = Mathf.Min(pos.x - radius, pointOnCircle.x - radius);
				float maxPosX = Mathf.Max(pos.x + radius, pointOnCircle.x + radius);
				float minPosY = Mathf.Min(pos.y - radius, pointOnCircle.y - radius);
				float maxPosY = Mathf.Max(pos.y + radius, pointOnCircle.y + radius);

				// The cast truncates toward zero. The indices are then clamped to the grid, and if
				// the box lies fully off one side the corner phase is skipped.
				int leftColumnIndex = (int)((minPosX - brickLeftOffset) / brickSizeAndOffset.x);
				int rightColumnIndex = (int)((maxPosX - brickLeftOffset) / brickSizeAndOffset.x);
				int topRowIndex = (int)((brickBottomOffset + brickSizeAndOffset.y - maxPosY) / brickSizeAndOffset.y);
				int bottomRowIndex = (int)((brickBottomOffset + brickSizeAndOffset.y - minPosY) / brickSizeAndOffset.y);

				bool isOutsideBricksArea = false;
				if (leftColumnIndex < 0)
				{
					if (rightColumnIndex < 0)
					{
						isOutsideBricksArea = true;
					}
					leftColumnIndex = 0;
				}
				if (rightColumnIndex >= 8)
				{
					if (leftColumnIndex >= 8)
					{
						isOutsideBricksArea = true;
					}
					rightColumnIndex = 7;
				}
				if (topRowIndex < 0)
				{
					if (bottomRowIndex < 0)
					{
						isOutsideBricksArea = true;
					}
					topRowIndex = 0;
				}
				if (bottomRowIndex >= 14)
				{
					if (topRowIndex >= 14)
					{
						isOutsideBricksArea = true;
					}
					bottomRowIndex = 13;
				}

				if (!isOutsideBricksArea)
				{
					// mediumIndex keeps the cell whose check ran last, so on a static hit it is
					// the cell that matched.
					int mediumIndex = 0;
					float r2 = radius * radius;
					Vector2 initialPoint = Vector2.zero;
					Vector2 cornerToCheck = Vector2.zero;

					bool cornerFound = false;

					// Grid points run one column and one row past the box, because each point is
					// the top-left corner of cell (row, column) and the box's far edges belong to
					// the next points.
					for (int columnIndexToCheck = leftColumnIndex; columnIndexToCheck <= rightColumnIndex + 1; columnIndexToCheck++)
					{
						// initialPoint.x is the left edge of column columnIndexToCheck.
						initialPoint.x = brickLeftOffset + columnIndexToCheck * brickSizeAndOffset.x;

						for (int rowIndexToCheck = topRowIndex; rowIndexToCheck <= bottomRowIndex + 1; rowIndexToCheck++)
						{
							// initialPoint.y is the top edge of row rowIndexToCheck. The four
							// cells around this point are checked in the order up-left, down-left,
							// down-right, up-right.
							initialPoint.y = brickBottomOffset + brickSizeAndOffset.y - rowIndexToCheck * brickSizeAndOffset.y;

							// The corner lies between the lines through the ball's sides.
							float cornerLine = initialPoint.y - slope * initialPoint.x;
							// Static corners need the point inside the swept strip; moving bricks
							// are tested at their own corners instead.
							bool crossingLine = cornerLine < leftCornerCirclePlaneIntercept && cornerLine > rightCornerCirclePlaneIntercept;

							int cornerRowIndex = rowIndexToCheck - 1;
							int cornerColumnIndex = columnIndexToCheck - 1;
							bool rowValid = cornerRowIndex >= 0 && cornerRowIndex < 14;
							bool columnValid = cornerColumnIndex >= 0 && cornerColumnIndex < 8;

							bool staticCornerHit = false;
							bool movingCornerHit = false;
							Vector2 movingCorner = Vector2.zero;
							int movingBrickIndex = -1;

							// Check UP LEFT Brick
							if (rowValid && columnValid)
							{
								mediumIndex = cornerRowIndex * 8 + cornerColumnIndex;
								Brick brick = bricks[mediumIndex];

								// A static solid brick touching this grid point counts when the
								// point is in the strip. Otherwise the cell's moving bricks are
								// tried, unless the cell index is already in the corner list.
								if (brick != null && brick.IsSolidState() && !brick.IsMovingBrick && crossingLine)
								{
									staticCornerHit = true;
								}
								else if (!movingBrickIndicesChecked.Contains(mediumIndex))
								{
									// Passing resolveMoveDistance as both the limit and the out
									// value keeps a moving corner only if it is strictly nearer
									// than everything so far; the out value never exceeds the
									// limit.
									movingCornerHit = IsCollidingWithMovingBrickCorner(ball, pos, dir, resolveMoveDistance, radius, mediumIndex, level, 
																						out resolveMoveDistance, out movingCorner, out movingBrickIndex);
								}
							}

							// Check DOWN LEFT Brick
							cornerRowIndex += 1;
							rowValid = cornerRowIndex >= 0 && cornerRowIndex < 14;
							// The remaining cells around this point are skipped once any of them
							// has hit.
							if (!staticCornerHit && !movingCornerHit && rowValid && columnValid)
							{
								mediumIndex = cornerRowIndex * 8 + cornerColumnIndex;
								Brick brick = bricks[mediumIndex];

								if (brick != null && brick.IsSolidState() && !brick.IsMovingBrick && crossingLine)
								{
									staticCornerHit = true;
								}
								else if (!movingBrickIndicesChecked.Contains(mediumIndex))
								{
									movingCornerHit = IsCollidingWithMovingBrickCorner(ball, pos, dir, resolveMoveDistance, radius, mediumIndex, level, 
																						out resolveMoveDistance, out movingCorner, out movingBrickIndex);
								}
							}

							// Check DOWN RIGHT Brick
							cornerColumnIndex += 1;
							columnValid = cornerColumnIndex >= 0 && cornerColumnIndex < 8;
							if (!staticCornerHit && !movingCornerHit && rowValid && columnValid)
							{
								mediumIndex = cornerRowIndex * 8 + cornerColumnIndex;
								Brick brick = bricks[mediumIndex];

								if (brick != null && brick.IsSolidState() && !brick.IsMovingBrick && crossingLine)
								{
									staticCornerHit = true;
								}
								else if (!movingBrickIndicesChecked.Contains(mediumIndex))
								{
									movingCornerHit = IsCollidingWithMovingBrickCorner(ball, pos, dir, resolveMoveDistance, radius, mediumIndex, level, 
																						out resolveMoveDistance, out movingCorner, out movingBrickIndex);
								}
							}

							// Check UP RIGHT Brick
							cornerRowIndex -= 1;
							rowValid = cornerRowIndex >= 0 && cornerRowIndex < 14;
							if (!staticCornerHit && !movingCornerHit && rowValid && columnValid)
							{
								mediumIndex = cornerRowIndex * 8 + cornerColumnIndex;
								Brick brick = bricks[mediumIndex];

								if (brick != null && brick.IsSolidState() && !brick.IsMovingBrick && crossingLine)
								{
									staticCornerHit = true;
								}
								else if (!movingBrickIndicesChecked.Contains(mediumIndex))
								{
									movingCornerHit = IsCollidingWithMovingBrickCorner(ball, pos, dir, resolveMoveDistance, radius, mediumIndex, level, 
																						out resolveMoveDistance, out movingCorner, out movingBrickIndex);
								}
							}

							if (staticCornerHit)
							{
								// A static hit still has to be strictly nearer than the best
								// distance so far along the actual path.
								float cornerDist = DistanceToCorner(pos, dir, initialPoint, r2);
								if (cornerDist < resolveMoveDistance)
								{
									resolveMoveDistance = cornerDist;
									collidingBrick = bricks[mediumIndex];
									cornerToCheck = initialPoint;
									cornerFound = true;
								}
							}
							else if (movingCornerHit)
							{
								// A moving hit already shortened resolveMoveDistance inside the
								// helper; the brick is taken from bricks at the index the helper
								// reported.
								collidingBrick = bricks[movingBrickIndex];
								cornerToCheck = movingCorner;
								cornerFound = true;
							}
						}
					}
					
					// Only the last accepted corner is used. Its contact point is the corner
					// itself, and the normal runs from the corner to the touching center.
					if (cornerFound)
					{
						pointOnCircle = pos + dir * resolveMoveDistance;
						Vector2 normal = (pointOnCircle - cornerToCheck);
						powerUpEventData.brickCollisionPointAndNormal.x = pointOnCircle.x - normal.x;
						powerUpEventData.brickCollisionPointAndNormal.y = pointOnCircle.y - normal.y;
						normal.Normalize();
						powerUpEventData.brickCollisionPointAndNormal.z = normal.x;
						powerUpEventData.brickCollisionPointAndNormal.w = normal.y;

						// Mirror reflection of the incoming direction about that normal.
						resolveDirection = Vector2.Reflect(dir, normal);
					}
				}
			}

			// General check
			if (collidingBrick != null)
			{
				// A moving brick hit on its side turns away from the ball.
				if (collidingBrick.IsMovingBrick && powerUpEventData.brickCollisionPointAndNormal.z != 0)
				{
					// Corner normals with a nonzero x part also count as side hits. Example: a
					// normal x of 0.7, with the ball on the brick's right, sets IsMovingRight to
					// false.
					collidingBrick.IsMovingRight = powerUpEventData.brickCollisionPointAndNormal.z > 0 ? false : true;
				}

				// Breakout mode
				if (LevelManager.Instance.IsBreakoutMode && (MatchGameState.Instance.LogicController as MatchLogicController).BreakoutLevelChangeInProgress)
				{
					// Both branches report the same brick and power-up data, and retainDirection
					// is false on every return.
					retainDirection = false;

					powerUpEventData.hitBrick = true;
					powerUpEventData.brick = collidingBrick;

					if (ball.ActivePowerUp != null)
					{
						powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
					}
				}
				else
				{
					// Standard mode
					retainDirection = false;

					powerUpEventData.hitBrick = true;
					powerUpEventData.brick = collidingBrick;

					if (ball.ActivePowerUp != null)
					{
						powerUpEventData.powerupTypeOnBall = ball.ActivePowerUp.Type;
					}
				}
				// True whenever any phase picked a brick.
				return true;
			}

			retainDirection = false;
			return false;
		}

		//---------------------------------------------------
		private static bool IsCollidingWithMovingBrickCorner(Ball ball, Vector2 pos, Vector2 direction, float maxDistance, float radius, 
															int brickIndex, Level level, out float resolveMoveDistance, 
															out Vector2 collidingCorner, out int collidingBrickIndex)
		{
			// Outputs start as "no hit"; resolveMoveDistance only ever drops below maxDistance.
			resolveMoveDistance = maxDistance;
			collidingCorner		= Vector2.zero;
			collidingBrickIndex = -1;

			float r = radius;
			float r2 = r * r;

			// Each solid moving brick listed in cell brickIndex is tested at its four corners,
			// taken from its current transform.
			List<Brick>	movingBricksInSamePosition	= level.MovingBricks[brickIndex];
			
			float dist = 0;
			int size1							= movingBricksInSamePosition.Count;
			// Only x and y of BrickSizeAndOffset are kept; this is the brick size, halved to reach
			// the corners.
			Vector2 tempCorner					= level.BrickSizeAndOffset;
			Vector2 halfTempCorner				= tempCorner / 2F;
			
			for (int j = 0; j < size1; j++)
			{
				// Only solid bricks can collide
				Brick brick = movingBricksInSamePosition[j];
				if (brick.IsSolidState())
				{
					// Recorded in the ball's corner list whether or not a corner is hit.
					ball.MovingBrickIndexCornersChecked.Add(brick.BrickIndex);

					// 0. Left Top
					tempCorner = brick.transform.position;
					// Top-left corner first; the next steps reach bottom-left, bottom-right and
					// top-right by adding or subtracting the full brick size.
					tempCorner.x -= halfTempCorner.x;
					tempCorner.y += halfTempCorner.y;
					
					dist = DistanceToCorner(pos, direction, tempCorner, r2);
					// Strictly less: on a tie, the earlier corner and brick are kept.
					if (dist < resolveMoveDistance)
					{
						resolveMoveDistance = dist;
						collidingCorner		= tempCorner;

						collidingBrickIndex	= brick.BrickIndex;
					}

					// 1. Left Bottom
					tempCorner.y -= level.BrickSizeAndOffset.y;

					dist = DistanceToCorner(pos, direction, tempCorner, r2);
					if (dist < resolveMoveDistance)
					{
						resolveMoveDistance = dist;
						collidingCorner		= tempCorner;

						collidingBrickIndex	= brick.BrickIndex;
					}

					// 2. Right Bottom
					tempCorner.x += level.BrickSizeAndOffset.x;

					dist = DistanceToCorner(pos, direction, tempCorner, r2);
					if (dist < resolveMoveDistance)
					{
						resolveMoveDistance = dist;
						collidingCorner		= tempCorner;

						collidingBrickIndex	= brick.BrickIndex;
					}

					// 3. Right Top
					tempCorner.y += level.BrickSizeAndOffset.y;

					dist = DistanceToCorner(pos, direction, tempCorner, r2);
					if (dist < resolveMoveDistance)
					{
						resolveMoveDistance = dist;
						collidingCorner		= tempCorner;

						collidingBrickIndex	= brick.BrickIndex;
					}
				}
			}
			// True only when some corner is strictly nearer than maxDistance.
			return resolveMoveDistance < maxDistance;
		}

		//---------------------------------------------------
		// Distance the circle travels along the direction until it touches the corner.
		private static float DistanceToCorner(Vector2 pos, Vector2 direction, Vector2 corner, float radiusSqr)
		{
			// Worked example: center (0, 0), direction (0.6, 0.8), corner (1, 2), radius squared
			// 0.25: projection 2.2, squared length 5, squared offset 5 - 4.84 = 0.16, half chord
			// 0.3, result 1.9.
			Vector2 circleToCorner = corner - pos;
			float dotCircleToCornerAndDirection = direction.x * circleToCorner.x + 
												  direction.y * circleToCorner.y;
			
			// Squared distance of the corner from the circle's path; corners behind the circle are ignored.
			float dist = dotCircleToCornerAndDirection > 0 ?  circleToCorner.x * circleToCorner.x + 
																circleToCorner.y * circleToCorner.y - 
																dotCircleToCornerAndDirection * dotCircleToCornerAndDirection : float.MaxValue;

			// Calculate the final distance only if the corner is close enough to the path to be hit
			dist = dist <= radiusSqr ? dotCircleToCornerAndDirection - Mathf.Sqrt(radiusSqr - dist) : float.MaxValue;
			// Assumes a unit direction. The result is negative when the corner already lies inside
			// the circle ahead of the center, and float.MaxValue when the corner is behind or
			// missed.
			return dist;
		}

		//---------------------------------------------------
		public static Vector2 ClampDirection(Vector2 direction)
		{
			// Raises |y| to 0.5 when it is below that, keeping both signs and making the result
			// unit length; other directions pass unchanged. Example: (0.98, 0.2) becomes about
			// (0.866, 0.5). Mathf.Sign treats 0 as positive, so y = 0 becomes 0.5.
			Vector2 result = direction;
			if (result.y > -0.5F && result.y < 0.5F)
			{
				result.y = Mathf.Sign(result.y) * 0.5F;
				result.x = Mathf.Sign(result.x) * Mathf.Sqrt(1F - result.y * result.y);
			}
			return result;
		}

		//---------------------------------------------------
		public static Vector2 ResolveReflectionWithClamp(Vector2 direction, Vector2 resolveDirection)
		{
			// A too shallow reflection is replaced by a steeper one, so the ball can't
			// keep bouncing between the walls along the same path.
			if (resolveDirection.y > -REFLECTION_SLOPE_THRESHOLD && 
				resolveDirection.y < REFLECTION_SLOPE_THRESHOLD)
			{
				// -1 when the bounce flipped the x direction (a side hit), 1 otherwise.
				int sideReflectionCollision = Mathf.Sign(direction.x) != Mathf.Sign(resolveDirection.x) ? -1 : 1;
				
				// If ball is moving up
				if (direction.y > 0)
				{
					// Upward ball: after a side hit y becomes 0.5 and the ball keeps rising;
					// otherwise y becomes -0.5. Example: (0.9, 0.436) turned into (-0.9, 0.436) by
					// a wall gives (-0.866, 0.5).
					direction.y = -sideReflectionCollision * REFLECTION_SLOPE_THRESHOLD;
				}
				// If ball is moving down
				else
				{
					// Downward ball: a side hit gives -0.5; otherwise y becomes 0.5.
					direction.y = sideReflectionCollision * REFLECTION_SLOPE_THRESHOLD;
				}

				// x keeps the resolved side, with the length that completes a unit vector.
				direction.x = Mathf.Sign(resolveDirection.x) * Mathf.Sqrt(1F - direction.y * direction.y);
				return direction;
			}

			// Avoid a direction that is exactly vertical.
			if (resolveDirection.x == 0)
			{
				// 0.001 in x and the matching unit-length y, keeping y's sign.
				resolveDirection.x = NUMERIC_ERROR_TOLERANCE;
				resolveDirection.y = Mathf.Sign(resolveDirection.y) * Mathf.Sqrt(1F - resolveDirection.x * resolveDirection.x);
			}

			return resolveDirection;
		}

		//---------------------------------------------------
		public static Vector2 ResolvePadReflectionWithClamp(Vector2 direction, Vector2 resolveDirection)
		{
			// A too shallow reflection off the pad keeps the side it points to,
			// but gets the minimal slope, so the ball can leave the pad.
			if (resolveDirection.y > -REFLECTION_SLOPE_THRESHOLD && resolveDirection.y < REFLECTION_SLOPE_THRESHOLD)
			{
				// A resolved y of exactly 0 falls to the downward branch; a resolved x of 0 counts
				// as rightward through Mathf.Sign.
				if (resolveDirection.y > 0F)
				{
					direction.y = REFLECTION_SLOPE_THRESHOLD;
				}
				else
				{
					direction.y = -REFLECTION_SLOPE_THRESHOLD;
				}

				// Example: a resolved (0.95, 0.31) becomes about (0.866, 0.5); the incoming
				// direction's own values are overwritten, not blended.
				direction.x = Mathf.Sign(resolveDirection.x) * Mathf.Sqrt(1F - direction.y * direction.y);
				return direction;
			}

			// Avoid a direction that is exactly vertical.
			if (resolveDirection.x == 0)
			{
				// Same nudge as in ResolveReflectionWithClamp.
				resolveDirection.x = NUMERIC_ERROR_TOLERANCE;
				resolveDirection.y = Mathf.Sign(resolveDirection.y) * Mathf.Sqrt(1F - resolveDirection.x * resolveDirection.x);
			}

			return resolveDirection;
		}

		//---------------------------------------------------
		public static Vector2 ClampBrickCornerReflection(Vector4 collisionPointAndNormal, Vector2 resolveDirection)
		{
			// Both normal parts nonzero means a diagonal normal, which the face tests never
			// report, so only corner bounces are changed, and only when |x| is below 0.4.
			if (collisionPointAndNormal.z != 0 && collisionPointAndNormal.w != 0 && 
				resolveDirection.x > -BRICK_CORNER_REFLECTION_THRESHOLD && resolveDirection.x < BRICK_CORNER_REFLECTION_THRESHOLD)
			{
				// Push the direction to the side the corner's normal points to.
				int sideCheck				= (int)Mathf.Sign(collisionPointAndNormal.z);
				// Example: a resolved (0.1, -0.995) with a normal x of -0.6 becomes (-0.4, about
				// -0.917).
				resolveDirection.x			= sideCheck * BRICK_CORNER_REFLECTION_THRESHOLD;
				resolveDirection.y			= Mathf.Sign(resolveDirection.y) * Mathf.Sqrt(1F - resolveDirection.x * resolveDirection.x);
			}
			return resolveDirection;
		}
	}
}
