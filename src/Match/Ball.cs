/*
 * Drives one pooled ball or projectile through a frame: UpdateBall spends the frame's movement
 * over a bounded series of collision steps against grid bricks, the pad and the screen borders,
 * reflecting or passing through, and feeding the power-up event data along the way.
 * UpdateBall_ResolveCollisionsInPlace handles scaling and pushes the ball out of moving bricks and
 * the pad without consuming movement. Border portals take the ball off one side and place it
 * beside an output portal, with a material cutoff applied meanwhile. Static members hold state
 * shared by every ball: the global velocity, the external forces, the default material and the
 * highest ball top used for life-loss checks.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.GameStates;
using Titan.Audio;
using Titan.Match;
using Titan.Misc;
using Titan.Managers;

namespace Titan.Match {
public class Ball : MonoBehaviour {
	/// <summary>
	/// Caps the collision steps taken in one UpdateBall call, so that repeated contacts cannot keep
	/// the loop running forever.
	/// </summary>
	const int MAX_COLLISION_RESOLVE_ITERATIONS = 10;
	/// <summary>
	/// Velocity given to non-ball projectiles, meaning instances pulled with isBall false.
	/// </summary>
	static float defaultVelocity = 5f;

	/// <summary>
	/// Shared speed that InitializeBall copies into each real ball. A ball keeps its copied value
	/// after later changes to this field.
	/// </summary>
	static float globalBallVelocity = 5f;
	public const float BALL_ACCELERATION_INTERVAL = 10f;

	public delegate void ExternalBallForce(Ball ball);

	/// <summary>
	/// Scales the brick pool's move vector into movingBricksOffset.
	/// </summary>
	const float MOVING_BRICKS_OFFSET_MULTIPLIER = 0f;
	static Vector3 movingBricksOffset;
	static Material defaultBallMaterialInstance;
	/// <summary>
	/// Highest ball top seen since the last ResetCurrentMaxYBallPosition, gathered over all balls
	/// by UpdateCurrentMaxYBallPosition.
	/// </summary>
	static float currentMaxYBallPosition;
	/// <summary>
	/// Callbacks run on every ball at the start of each collision step in UpdateBall, in reverse
	/// order of adding.
	/// </summary>
	static List<ExternalBallForce> externalBallForces;
	public bool HasUsedPortal { get { return hasUsedPortal; } }
	public bool IgnoreCollisionWithBorders { get { return ignoreCollisionWithBorders; } }

	public static float CurrentMaxYBallPosition { get { return currentMaxYBallPosition; } }
	public static Vector2 MovingBricksOffset { get { return movingBricksOffset; } }
	public static Material DefaultBallMaterialInstance { get { return defaultBallMaterialInstance; } }

	#region Member Fields
	[SerializeField] SpriteRenderer spriteRenderer;
	[SerializeField] SpriteRenderer shadowSpriteRenderer;
	[SerializeField] AudioObject OnBallLossAudioObject;
	[SerializeField] TrailRenderer trailRenderer;
	[SerializeField] int defaultDamage = 1;
	float velocity;
	int damage;
	int breakThrough;
	bool isBall = false;
	float defaultRadius;

	bool scaling = false;
	float wantedScale;
	float actualScale;
	float scalingTime;
	float oneOverScalingTime;
	float scaleDiff;
	float highestUpscaleingPoint;
	float normalizedTime;

	float radius;

	PowerUp activePowerUp;
	Vector2 direction = Vector2.one;
	PowerUp.PowerUpEventData powerUpEventData;
	MatchLogicController mlc;

	/// <summary>
	/// Brick indices the moving-brick solver has already handled. InitializeBall creates these
	/// lists once and never clears them.
	/// </summary>
	List<int> movingBrickIndexCornersChecked;
	List<int> movingBrickIndexLeftRightChecked;

	[Header("Portal Section")]
	[SerializeField] AudioObject AO_PortalIn;
	bool isBallLost = false;
	bool hasUsedPortal = false;
	bool ignoreCollisionWithBorders = false;
	Brick_BorderPortal portal;
	Brick_BorderPortal outputPortal;
	Vector2 outputDirection;
	/// <summary>
	/// Shader id for the material's cutoff vector, used to clip the sprite while the ball passes
	/// through a portal.
	/// </summary>
	int ballCutoffPropertyId;
	/// <summary>
	/// Set when the ball leaves a portal. UpdateBall clears it and restores the cutoff once the
	/// ball is fully back inside the x range.
	/// </summary>
	bool updatePortalCutoff;
	#endregion

	#region GetPropertys
	public int Damage { get { return damage; } set { damage = value; } }
	public float Radius { get { return radius; } }
	public float DefaultRadius { get { return defaultRadius; } }
	public Vector2 Direction { get { return direction; } set { direction = value; } }
	public static float GlobalBallVelocity {
		get {
			return globalBallVelocity;
		}
		set {
			// In breakout levels the value is capped at the collection's maximum. Other levels
			// accept it as given.
			if (LevelManager.Instance.CurrentLevel.LevelType == LevelType.Breakout) {
				globalBallVelocity = Mathf.Min(value, BreakoutLevelCollection.Instance.BallMaximumVelocity);
			} else {
				globalBallVelocity = value;
			}

		}
	}
	public float Velocity { get { return velocity; } set { velocity = value; } }
	public int BreakThrough { get { return breakThrough; } set { breakThrough = value; } }
	public bool IsBall { get { return isBall; } set { isBall = value; } }
	public SpriteRenderer SpriteRenderer { get { return spriteRenderer; } }
	public SpriteRenderer ShadowSpriteRenderer { get { return shadowSpriteRenderer; } }
	public PowerUp ActivePowerUp { get { return activePowerUp; } }
	public TrailRenderer TrailRenderer { get { return trailRenderer; } }
	public MatchLogicController MatchLogicController { get { return mlc; } }

	public List<int> MovingBrickIndexCornersChecked { get { return movingBrickIndexCornersChecked; } }
	public List<int> MovingBrickIndexLeftRightChecked { get { return movingBrickIndexLeftRightChecked; } }

	#endregion

	#region Static
	public static void AddExternalBallForce(ExternalBallForce force) {
		if (externalBallForces == null) {
			externalBallForces = new List<ExternalBallForce>();
		}
		externalBallForces.Add(force);
	}
	public static void ClearExternalBallForces() {
		if (externalBallForces != null) {
			externalBallForces.Clear();
		}
	}

	public static void SetMovingBricksOffset() {
		// An upward y component is dropped, and y is always zeroed outside breakout mode, so a
		// shared offset never pushes balls upward.
		movingBricksOffset = BrickPool.Instance.MoveVector * MOVING_BRICKS_OFFSET_MULTIPLIER;
		if ((movingBricksOffset.y > 0f) || (LevelManager.Instance.IsBreakoutMode == false)) {
			movingBricksOffset.y = 0f;
		}
	}
	#endregion

	public void ApplyPowerUp(PowerUp powerUp, bool setPowerUpColor = true) {
		activePowerUp = powerUp;
		if (setPowerUpColor) {
			// With setPowerUpColor false, the power-up still counts as active but the ball keeps
			// its current material.
			spriteRenderer.sharedMaterial = powerUp.PowerUpBallMaterial;
		}
	}
	public void RemovePowerUp(PowerUp powerUp) {
		// Only clears the effect when the given power-up is the active one, so an older power-up
		// cannot strip a newer one's material.
		if (activePowerUp == powerUp) {
			activePowerUp = null;
			spriteRenderer.sharedMaterial = defaultBallMaterialInstance;
		}
	}
	public static void ClearDefaultBallMaterialInstance() {
		defaultBallMaterialInstance = null;
	}

	/// <summary>
	/// Runs once per instance, when it is created, before any InitializeBall. It fills the fields
	/// that survive pooling.
	/// </summary>
	public void InitializeBallConstants() {
		powerUpEventData = new PowerUp.PowerUpEventData();
		mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
		// The first ball creates a copy of its material that all balls share; later balls reuse it
		// until ClearDefaultBallMaterialInstance is called.
		if (defaultBallMaterialInstance == null) {
			defaultBallMaterialInstance = Instantiate(spriteRenderer.sharedMaterial);
		}
		spriteRenderer.sharedMaterial = defaultBallMaterialInstance;
		// Each ball gets its own shadow material, so portal cutoffs on one shadow do not clip the
		// others.
		shadowSpriteRenderer.sharedMaterial = Instantiate(shadowSpriteRenderer.sharedMaterial);
		ballCutoffPropertyId = Shader.PropertyToID("_Cutoff");
	}
	/// <summary>
	/// Prepares a pulled ball for use and resets damage, velocity, radius, position, direction,
	/// break-through, power-up and portal flags.
	/// </summary>
	public void InitializeBall(Vector2 position, Vector2 direction, bool isBall, bool spawnOnPad, bool createInstanceOfMaterial) {
		this.isBall = isBall;
		scaling = false;
		damage = defaultDamage;

		if (isBall) {
			velocity = globalBallVelocity;
			trailRenderer.enabled = true;
		} else {
			velocity = defaultVelocity;
			trailRenderer.enabled = false;
		}

		// The radius comes from the sprite's rendered half-width, so it follows the transform's
		// current scale.
		radius = spriteRenderer.bounds.extents.x;
		defaultRadius = radius;

		if (spawnOnPad) {
			// A ball spawned on the pad sits one radius above the given point, with zero velocity
			// until something else sets it moving.
			transform.position = position + new Vector2(0, radius);
			velocity = 0f;
		} else {
			transform.position = position;
		}
		this.direction = direction.normalized;

		breakThrough = 0;
		activePowerUp = null;

		if (createInstanceOfMaterial) {
			// Reading the material property makes a per-ball copy, which is then stored as the
			// shared material so later SetVector calls affect only this ball.
			spriteRenderer.sharedMaterial = spriteRenderer.material;
		}

		if (movingBrickIndexCornersChecked == null) {
			movingBrickIndexCornersChecked = new List<int>();
		}
		if (movingBrickIndexLeftRightChecked == null) {
			movingBrickIndexLeftRightChecked = new List<int>();
		}

		hasUsedPortal = false;
		ignoreCollisionWithBorders = false;
	}
	public void UpdateRadius() {
		radius = spriteRenderer.bounds.extents.x;
	}

	public static void ResetGlobalVelocity(Level level) {
		if(level.LevelType == LevelType.Breakout) {
			globalBallVelocity = BreakoutLevelCollection.Instance.BallStartingVelocity;
		}else {
			globalBallVelocity = level.StartingBallVelocity;
		}
		
	}
	/// <summary>
	/// Called on every return to the pool. It restores the prefab scale and radius, detaches any
	/// power-up, cancels portal state and resets the cutoff on both materials.
	/// </summary>
	public void ResetBall(Transform prefabTransform) {
		isBallLost = false;
		scaling = false;
		transform.localScale = prefabTransform.localScale;
		UpdateRadius();
		trailRenderer.Clear();

		if (activePowerUp != null) {
			activePowerUp.RemoveEffectedBall(this);
		}
		hasUsedPortal = false;
		ignoreCollisionWithBorders = false;
		updatePortalCutoff = false;
		spriteRenderer.sharedMaterial.SetVector(ballCutoffPropertyId, new Vector4(-2.8125f, 2.8125f, -100, 100));
		shadowSpriteRenderer.sharedMaterial.SetVector(ballCutoffPropertyId, new Vector4(-2.8125f, 2.8125f, -100, 100));
	}
	public void UpdateBall(Level level, Vector4 screenBorders, Pad pad) {
		// The frame's travel distance is a budget. Each collision step moves the ball to its
		// nearest contact and subtracts that distance until the budget or the step cap runs out.
		float movementThisStep = velocity * Time.deltaTime;
		bool justDirectionChange = (externalBallForces != null && externalBallForces.Count > 0);
		int protectiveCountDown = MAX_COLLISION_RESOLVE_ITERATIONS;
		while (movementThisStep > 0f && protectiveCountDown > 0) {
			powerUpEventData.ResetEventData(this, direction);
			if (justDirectionChange) {
				for (int i = externalBallForces.Count - 1; i >= 0; i--) {
					externalBallForces[i].Invoke(this);
				}
			}

			protectiveCountDown--;
			Vector2 collisionDirection;
			float brickCollisionDistance;
			Vector2 moveVector;

			//standardGrid Collision blocks Power Up Collision and vice versa
			bool destroyBrick;
			// Grid bricks are tested first. On a grid hit the pad test is skipped, and the brick
			// distance is compared only with the border distance.
			bool hitStandardGridBrickCollider = CircleCollisionSolver.ResolveCollision_Bricks_StandardGrid(level, this, movementThisStep, out collisionDirection, out brickCollisionDistance, powerUpEventData, out destroyBrick);

			// Only reached with no grid hit. A pad contact sets both the reflected direction and
			// the final position from the pad solver's move vector.
			if (!hitStandardGridBrickCollider && CircleCollisionSolver.ResolveCollision_Pad(screenBorders, this, movementThisStep, pad, out collisionDirection, out brickCollisionDistance, out moveVector, powerUpEventData)) {
				direction = CircleCollisionSolver.ResolvePadReflectionWithClamp(direction, collisionDirection);
				transform.position = moveVector;
			} else {
				Vector2 screenBorderCollisionDirection;
				float borderCollisionDistance;
				// The border solver receives the brick distance, and its border distance decides
				// which of the two contacts comes first.
				CircleCollisionSolver.ResolveCollision_Borders(screenBorders, this, movementThisStep, brickCollisionDistance, out screenBorderCollisionDirection, out borderCollisionDistance, powerUpEventData);
				// A brick contact wins only when it lies within the remaining movement and before
				// the border. For example, remaining 0.3, brick 0.1 and border 0.25 gives a move
				// of 0.1, which leaves 0.2 for the next step.
				if (brickCollisionDistance < movementThisStep && brickCollisionDistance < borderCollisionDistance) {
					//Border Brick collision - hit something with movement reflection
					moveVector = (Vector2)transform.position + direction * brickCollisionDistance;
					movementThisStep -= brickCollisionDistance;
					if (hitStandardGridBrickCollider) {
						if (powerUpEventData.brick.Type == BrickType.Unstable) {
							// The brick is passed through, with no reflection, only when
							// TakeDamage reports it destroyed and the ball still has
							// break-through. Otherwise the ball bounces. Unstable bricks also
							// receive the active power-up.
							destroyBrick = ((Brick_Unstable)powerUpEventData.brick).TakeDamage(damage, level, activePowerUp) && breakThrough > 0;
						} else {
							destroyBrick = powerUpEventData.brick.TakeDamage(damage, level) && breakThrough > 0;
						}
					}
					if (destroyBrick == false) {
						if (hitStandardGridBrickCollider) {
							// Reflect, then clamp again against the recorded contact point and
							// normal, so corner hits do not produce directions that are too flat.
							direction = CircleCollisionSolver.ResolveReflectionWithClamp(direction, collisionDirection);
							direction = CircleCollisionSolver.ClampBrickCornerReflection(powerUpEventData.brickCollisionPointAndNormal, direction);
						} else {
							direction = CircleCollisionSolver.ResolvePadReflectionWithClamp(direction, collisionDirection);
						}
					}
					transform.position = moveVector;
				} else {
					//ordinary border collision or free movement - move and take the resolved border direction
					powerUpEventData.hitBrick = false;
					// No brick comes first, so the ball travels up to the border distance and
					// takes the direction the border solver resolved.
					moveVector = (Vector2)transform.position + direction * borderCollisionDistance;
					movementThisStep -= borderCollisionDistance;
					direction = screenBorderCollisionDirection;
					transform.position = moveVector;
				}
			}

			// A pad hit with a positive fourth component in the contact data activates the
			// collected power-up.
			if (powerUpEventData.hitPad && powerUpEventData.padCollisionPointAndNormal.w > 0f) {
				PowerUpPool.Instance.ActivateCollectedPowerUp(this);
			}
			if (activePowerUp != null) {
				activePowerUp.UpdatePowerUpEvents(powerUpEventData, 0.5f);
			}
			PowerUpPool.Instance.PowerUpEventHandler.UpdatePowerUpEvents(powerUpEventData, transform.localScale.x);

			// Once the ball's top is below the lower border it returns to the pool, and the loop
			// stops because this instance has been reset.
			if (transform.position.y + radius < screenBorders.z) {
				BallPool.Instance.Put(this);
				OnBallLossAudioObject.Play();
				break;
			}
			if (ignoreCollisionWithBorders) {
				// While in a portal, the output is triggered only once the ball lies fully beyond
				// the left or right border plus a 0.1 margin.
				if (transform.position.x + radius + 0.1f < screenBorders.x || transform.position.x - radius - 0.1f > screenBorders.y) {
					OnBorderPortalOutput();
				}
			}
			// A ball wholly above the top of the highest brick is handed to breakout detection.
			if (transform.position.y - radius > BrickPool.Instance.transform.position.y + BrickPool.Instance.HighestBrickTop) {
				CircleCollisionSolver.DetectBreakout(this);
			}
		}

		if (updatePortalCutoff) {
			// The normal cutoff is restored only when both edges of the ball are within the x
			// range of the cutoff vector.
			if (transform.position.x - radius >= -2.8125f) {
				if (transform.position.x + radius <= 2.8125f) {
					updatePortalCutoff = false;
					spriteRenderer.sharedMaterial.SetVector(ballCutoffPropertyId, new Vector4(-2.8125f, 2.8125f, -100, 100));
					shadowSpriteRenderer.sharedMaterial.SetVector(ballCutoffPropertyId, new Vector4(-2.8125f, 2.8125f, -100, 100));
				}
			}
		}
	}

    /// <summary>
    /// Borders are ignored from here until OnBorderPortalOutput. The stored exit direction is the
    /// incoming direction with x mirrored and then clamped.
    /// </summary>
    public void OnBorderPortalHit(Brick_BorderPortal portal) {
		hasUsedPortal = true;
		ignoreCollisionWithBorders = true;
		this.portal = portal;
		outputPortal = portal.OutputPortal;
		
		direction.x = -direction.x;
		//Set output direction
		outputDirection = direction;
		outputDirection = CircleCollisionSolver.ClampDirection(outputDirection);
		//set start direction
		direction.x = Mathf.Sign(transform.position.x - portal.transform.position.x);
		direction.y = portal.transform.position.y - transform.position.y;
		direction.Normalize();
		AO_PortalIn.Play();
		//Cutoff
		spriteRenderer.sharedMaterial.SetVector(ballCutoffPropertyId, new Vector4(-2.7f, 2.7f, -100, 100));
		shadowSpriteRenderer.sharedMaterial.SetVector(ballCutoffPropertyId, new Vector4(-2.7f, 2.7f, -100, 100));
	}
	void OnBorderPortalOutput() {
		hasUsedPortal = false;
		ignoreCollisionWithBorders = false;
		// The ball appears half a brick width beside the output portal, on the left for column 0
		// and on the right otherwise. For example, a width of 0.5 gives an offset of ±0.25.
		float halfBrickWidth = LevelManager.Instance.CurrentLevel.BrickSizeAndOffset.x * 0.5f;
		float dirComponentX = outputPortal.BrickColumn == 0 ? -halfBrickWidth : halfBrickWidth;
		transform.position = outputPortal.transform.position + new Vector3(dirComponentX, 0, 0);
		// Clearing the trail avoids drawing a streak across the screen from the teleport.
		trailRenderer.Clear();
		direction = outputDirection;
		//if the balland portal are in same column they woul directly teleport back and forth so mirrow the direction component
		if (outputPortal.BrickColumn == portal.BrickColumn) {
			direction.x = -direction.x;
		}
		portal = null;
		outputPortal = null;
		// An upscale still running is finished at once, so the ball does not keep growing after
		// re-entry.
		if (scaling) {
			//Check if radius is not too big in Breakout Level, too much fail
			if (scaleDiff > 0f && actualScale < wantedScale) {
				scaling = false;
				actualScale = wantedScale;
				transform.localScale = new Vector3(actualScale, actualScale, 0f);
				UpdateRadius();
			}
		}
		updatePortalCutoff = true;
	}
	/// <summary>
	/// Returns a ball that is mid-portal to normal border collision and moves it back inside the
	/// borders.
	/// </summary>
	public void OnBorderPortalInteruptedByBreakout() {
		if (hasUsedPortal) {
			ignoreCollisionWithBorders = false;
			Vector3 pos = transform.position;
			float posX = pos.x;
			float left = posX - radius;
			float right = posX + radius;
			Vector4 borders = mlc.ScreenBorders;
			float breakOutTolerance = 0.001f;
			//fix overlap and set direction
			direction = outputDirection;
			// Mirroring the stored exit direction again restores the incoming x sign, clamped.
			direction.x = -direction.x;
			float overlap = 0;
			// The overlap plus a small tolerance moves the ball back inside. For example, left
			// border -2.5 and ball left edge -2.6 shift x by +0.101.
			if (left < borders.x) {
				overlap = borders.x - left;
				overlap += breakOutTolerance;
            } else if (right > borders.y) {
				overlap = borders.y - right;
				overlap -= breakOutTolerance;
            }
			pos.x = posX + overlap;
			transform.position = pos;
        }
	}

	/// <summary>
	/// Starts scaling from the ball's current scale, so interrupted rescales keep going. The time
	/// left scales with the share of the change still remaining: fromScale 1, toScale 2, duration 4
	/// and current scale 1.5 give 2 seconds.
	/// </summary>
	public void RescaleBall(float fromScale, float toScale, float duration, Vector4 borders) {
		scaling = true;
		actualScale = transform.localScale.x;
		wantedScale = toScale;
		scaleDiff = toScale - fromScale;
		scalingTime = (1 - ((actualScale - fromScale) / scaleDiff)) * duration;
		oneOverScalingTime = 1 / scalingTime;
	}
	/// <summary>
	/// Runs each frame while scaling. It applies the current scale, then advances it, so each
	/// advance shows one frame later.
	/// </summary>
	void UpdateScalingStep(Vector4 borders) {
		highestUpscaleingPoint = BrickPool.Instance.LowestBrickBottom + BrickPool.Instance.transform.position.y;
		// An overshoot in either direction snaps to the target scale and ends the scaling.
		if ((scaleDiff > 0 && actualScale > wantedScale) || (scaleDiff < 0 && actualScale < wantedScale)) {
			scaling = false;
			actualScale = wantedScale;
		}
		transform.localScale = new Vector3(actualScale, actualScale, 0f);
		if (actualScale <= wantedScale) {
			// While growing below the wrecking-ball size, the radius near the lowest brick bottom
			// is forced to the full enlarged size and the ball is pushed down below that line.
			// Elsewhere the radius follows the sprite.
			if (radius < defaultRadius * PowerUp_WreckingBall.wreckingBallScaleMultiplier && scaleDiff > 0f) {

				if (transform.position.y + defaultRadius * 3f > highestUpscaleingPoint) {
					radius = defaultRadius * PowerUp_WreckingBall.wreckingBallScaleMultiplier;
					if (transform.position.y + defaultRadius * PowerUp_WreckingBall.wreckingBallScaleMultiplier > highestUpscaleingPoint) {
						transform.position = new Vector3(transform.position.x, highestUpscaleingPoint - defaultRadius * PowerUp_WreckingBall.wreckingBallScaleMultiplier - 0.0001f);
					}
				} else {
					UpdateRadius();
				}
				// After growing, the ball is pushed above the pad and inside the borders by a
				// small margin. The border push is skipped while the ball is passing through a
				// portal.
				if (transform.position.y - radius < Pad.Instance.transform.position.y) {
					transform.position = new Vector3(transform.position.x, Pad.Instance.transform.position.y + radius + 0.001f, transform.position.z);
				}
				if (!ignoreCollisionWithBorders) {
					if (borders.x > transform.position.x - radius) {
						transform.position = new Vector3(borders.x + radius + 0.001f, transform.position.y);
					} else if (borders.y < transform.position.x + radius) {
						transform.position = new Vector3(borders.y - radius - 0.001f, transform.position.y);
					}
				}
			}
		} else {
			UpdateRadius();
		}
		actualScale += scaleDiff * oneOverScalingTime * Time.deltaTime;
	}
	/// <summary>
	/// Moves the ball with the shared moving-bricks offset, then pushes it out of moving bricks and
	/// the pad. It does not use the movement budget.
	/// </summary>
	public void UpdateBall_ResolveCollisionsInPlace(Level level, Pad pad, Vector4 borders) {
		transform.position += (Vector3)movingBricksOffset;
		if (scaling) {
			UpdateScalingStep(borders);
		}

		Vector2 squashedPosition;

		//ball outer border collider
		if (CircleCollisionSolver.ResolveCollision_MovingBricks_StandardGrid(level, this, out squashedPosition)) {
			transform.position = squashedPosition;
		}

		//ball to pad
		if (CircleCollisionSolver.ResolveCollision_Pad_MovingBricks(this, pad, out squashedPosition)) {
			transform.position = squashedPosition;
		}
	}

	public static void ResetCurrentMaxYBallPosition() {
		currentMaxYBallPosition = float.MinValue;
	}
	/// <summary>
	/// Expected each frame after ResetCurrentMaxYBallPosition and before TryTriggerLifeLost. It
	/// records this ball's top and reports the ball lost once it falls below the pad's bottom.
	/// </summary>
	public void UpdateCurrentMaxYBallPosition() {
		if (isBall) {
			float maxBallPosition = transform.position.y + radius;
			// isBallLost keeps a ball from being reported twice, and portal balls are never
			// reported while they travel.
			if (hasUsedPortal == false && isBallLost == false) {
				//if Ball is below the lower pad border its lost.
				if (Pad.Instance.Bounds.min.y > maxBallPosition && !MatchLogicController.WinCondition) {
					OnBallLost();
				}
			}
			if (hasUsedPortal) {
				//Second Condition if Ball can no longer enter the portals but last ball can reach it. (calc from ortho + linear backwards X)
				//if Ball is below the lower pad border its lost.
				currentMaxYBallPosition = Mathf.Max(Pad.Instance.Bounds.min.y, currentMaxYBallPosition);
			} 
			currentMaxYBallPosition = Mathf.Max(maxBallPosition, currentMaxYBallPosition);
		}
	}
	public void OnBallLost() {
		isBallLost = true;
		StatsManager.Instance.ReportBallLost();
	}
	public static void TryTriggerLifeLost() {
		// A life is lost only when every ball's top, taken together, stayed below the pad's
		// bottom.
		if (Pad.Instance.Bounds.min.y > currentMaxYBallPosition) {
			((MatchLogicController)MatchGameState.Instance.LogicController).UpdateOnLifeLost();
		}
	}
}
}
