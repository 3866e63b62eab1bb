/*
 * Owns every power-up instance. Inactive ones wait in one stack per type, live ones sit in a
 * linked list that UpdatePowerUps steps through each frame, and picked-up ones wait in a
 * last-in-first-out stack shown on the pad until a ball takes them. Pull and Put move instances
 * between the stacks and the live list and keep the coin and gem tally in step. The static
 * instance is set in Awake. The separate event handler is initialized here and updated after the
 * list each frame, before the frame's destroyed bricks are cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.Managers;
using Titan.Audio;

namespace Titan.Match
{
    public class PowerUpPool : MonoBehaviour
    {
        [SerializeField]
        private AudioObject powerUpPickUpAudioObject;

        [SerializeField]
        private AudioObject coinsPickUpAudioObject;

        [SerializeField]
        private AudioObject gemPickUpAudioObject;

        private static PowerUpPool instance;

        private LinkedList<PowerUp> powerUps;
        /// <summary>
        /// Static cursors shared by UpdatePowerUps, IsLevelGoalActive and DeactivateAllPowerUps;
        /// holding the next node lets the current one leave the list mid-walk.
        /// </summary>
        private static LinkedListNode<PowerUp> powerUpsIterationNode;
        private static LinkedListNode<PowerUp> powerUpsIterationNodeNext;
        /// <summary>
        /// Power-ups picked up but not yet applied; the top one is activated first and shown on the
        /// pad.
        /// </summary>
        private Stack<PowerUp> collectedPowerUps;

        /// <summary>
        /// Counts wrecking balls in the collected stack, so ContainsPowerUpToDestroyUnbreakables
        /// does not need to search it.
        /// </summary>
        private int numberOfWreckingBallPowerUpsCollected = 0;

        private Stack<PowerUp>[] stacks;
        private PowerUp[] prefabs;
        private int[] prefabsPrefillCapacity;

        private int numberOfCurrencyPowerupsActive = 0;
        private List<PowerUp> activeCurrencyPowerups;

        [SerializeField]
        private PowerUpEventHandler powerUpEventHandler;
        public PowerUp PowerUpEventHandler { get { return powerUpEventHandler; } }

        public static PowerUpPool Instance { get { return instance; } }
        public int NumberOfCurrencyPowerupsActive { get { return numberOfCurrencyPowerupsActive; } }
        public List<PowerUp> ActiveCurrencyPowerups { get { return activeCurrencyPowerups; } }

        private void Awake()
        {
            instance = this;
            Initialize(PowerUpCollection.PowerUpCollectionPrefab);
        }

        public void Initialize(PowerUpCollection powerUpCollection)
        {
            // Runs only once; later calls are ignored whatever collection they pass.
            if (prefabs == null)
            {
                PowerUp[] prefabs = powerUpCollection.PowerUps;
                int[] prefabsPrefillCapacity = powerUpCollection.PowerUpPrefillCapacity;

                this.prefabs = new PowerUp[prefabs.Length];
                this.prefabsPrefillCapacity = new int[prefabs.Length];

                for (int i = 0; i < this.prefabs.Length; i++)
                {
                    // Prefabs are stored at the index of their Type, so every prefab's Type value
                    // must be below the number of prefabs in the collection.
                    int index = (int)prefabs[i].Type;
                    this.prefabs[index] = prefabs[i];
                    this.prefabsPrefillCapacity[index] = prefabsPrefillCapacity[i];
                }

                // One stack for each type before Undefined, 18 in all.
                stacks = new Stack<PowerUp>[(int)PowerUp.PowerUpType.Undefined];
                for (int i = 0; i < stacks.Length; i++)
                {
                    stacks[i] = new Stack<PowerUp>();
                }
                powerUps = new LinkedList<PowerUp>();
                collectedPowerUps = new Stack<PowerUp>();
                activeCurrencyPowerups = new List<PowerUp>();
                // The event handler is set up here and never goes through Pull.
                powerUpEventHandler.InitializePowerUp();

                PrefillPool(powerUpCollection);
            }
        }

        public void PrefillPool(PowerUpCollection powerUpCollection)
        {
            for (int i = 0; i < prefabs.Length; i++)
            {
                PowerUp powerUpPrefab = prefabs[i];
                int prefilledObjectsCount = prefabsPrefillCapacity[i];

                // Prefilled copies start hidden under the pool's transform.
                for (int j = 0; j < prefilledObjectsCount; j++)
                {
                    PowerUp powerUp = Instantiate(powerUpPrefab);
                    powerUp.transform.parent = transform;
                    powerUp.gameObject.SetActive(false);
                    stacks[(int)powerUpPrefab.Type].Push(powerUp);
                }
            }
        }

        public void UpdatePowerUps()
        {
            powerUpsIterationNode = powerUps.First;
            while (powerUpsIterationNode != null)
            {
                // The next node is taken first because an update may deactivate the power-up, and
                // Put removes its node from the list.
                powerUpsIterationNodeNext = powerUpsIterationNode.Next;
                PowerUp powerUp = powerUpsIterationNode.Value;
                powerUp.UpdateOnDestroyedBrickEvent();
                powerUp.UpdatePowerUp();
                powerUpsIterationNode = powerUpsIterationNodeNext;
            }

            /* Explicitly update Pad Event Handler each frame at the end*/
            powerUpEventHandler.UpdateOnDestroyedBrickEvent();

            BrickPool brickPool = BrickPool.Instance;
            brickPool.OnHitAnimatorUpdate();
            // Clearing only after every listener has run means each destroyed brick reaches each
            // power-up in one update only.
            brickPool.DestroyedBricks.Clear();
        }

        /// <summary>
        /// Takes the instance out of the live list, hides it and pushes it onto its type's stack;
        /// coins and gems also leave the currency tally.
        /// </summary>
        public void Put(PowerUp powerUp)
        {
            powerUps.Remove(powerUp);
            powerUp.gameObject.SetActive(false);
            stacks[(int)powerUp.Type].Push(powerUp);

            if(powerUp.Type == PowerUp.PowerUpType.Coin || powerUp.Type == PowerUp.PowerUpType.Gem)
            {
                numberOfCurrencyPowerupsActive--;
                activeCurrencyPowerups.Remove(powerUp);
            }
        }

        /// <summary>
        /// Reuses a pooled instance, or instantiates the prefab if the type's stack is empty. It
        /// then links, shows, positions and initializes the instance in that order, so
        /// InitializePowerUp reads the sprite bounds at the spawn position. originBrickIndex
        /// defaults to -1.
        /// </summary>
        public PowerUp Pull(PowerUp.PowerUpType powerUpType, Vector2 spawnPosition, int originBrickIndex = -1)
        {
            PowerUp powerUp;
            Stack<PowerUp> stack = stacks[(int)powerUpType];
            if (stack.Count > 0)
            {
                powerUp = stack.Pop();
            }
            else
            {
                powerUp = Instantiate(prefabs[(int)powerUpType]);
                powerUp.transform.parent = transform;
            }

            powerUp.AddToList(powerUps);
            powerUp.gameObject.SetActive(true);
            powerUp.transform.position = spawnPosition;
            powerUp.InitializePowerUp();

            powerUp.OriginBrickIndex = originBrickIndex;

            if (powerUp.Type == PowerUp.PowerUpType.Coin || powerUp.Type == PowerUp.PowerUpType.Gem)
            {
                numberOfCurrencyPowerupsActive++;
                activeCurrencyPowerups.Add(powerUp);
            }

            return powerUp;
        }

        /// <summary>
        /// Unlike Pull, this neither activates the object nor sets its position; the stack is
        /// chosen by the prefab's Type.
        /// </summary>
        public LevelGoal PullLevelGoal(LevelGoal levelGoalPrefab)
        {
            LevelGoal levelGoal;
            Stack<PowerUp> stack = stacks[(int)levelGoalPrefab.Type];
            if (stack.Count > 0)
            {
                levelGoal = (LevelGoal)stack.Pop();
            }
            else
            {
                levelGoal = Instantiate(levelGoalPrefab);
                levelGoal.transform.parent = transform;
            }

            levelGoal.AddToList(powerUps);
            levelGoal.InitializePowerUp();

            return levelGoal;
        }

        /// <summary>
        /// Linear search for the first live instance of the type; the cast assumes a level goal
        /// type is asked for.
        /// </summary>
        public bool IsLevelGoalActive(PowerUp.PowerUpType powerUpType, out LevelGoal levelGoal)
        {
            powerUpsIterationNode = powerUps.First;
            while (powerUpsIterationNode != null && powerUpsIterationNode.Value.Type != powerUpType)
            {
                powerUpsIterationNode = powerUpsIterationNode.Next;
            }

            bool isLevelGoalActive = powerUpsIterationNode != null;
            levelGoal = isLevelGoalActive ? (LevelGoal)powerUpsIterationNode.Value : null;

            return isLevelGoalActive;
        }

        public void ActivateCollectedPowerUp(Ball ball)
        {
            PowerUp activeBallPowerUp = ball.ActivePowerUp;
            // Only the top collected power-up is tried, and only if the ball has none or the combo
            // is allowed; otherwise nothing changes.
            if (collectedPowerUps.Count > 0)
            {
                if (activeBallPowerUp == null || ((PowerUp_Collectible)collectedPowerUps.Peek()).IsAllowedPowerUpCombo(activeBallPowerUp.Type))
                {
                    PowerUp powerUp = collectedPowerUps.Pop();
                    if(powerUp.Type == PowerUp.PowerUpType.WreckingBall)
                    {
                        numberOfWreckingBallPowerUpsCollected--;
                    }

                    // Back in the live list, applied to this one ball only, then hidden and
                    // switched to its active step.
                    powerUp.AddToList(powerUps);
                    powerUp.PowerUp_OnActivate(ball);
                    powerUp.PowerUp_OnActivateFinish();

                    SpriteRenderer outSprite = null;
                    if (collectedPowerUps.Count > 0)
                    {
                        outSprite = collectedPowerUps.Peek().SpriteRenderer;
                    }

                    // The pad shows the next waiting power-up, or nothing when the stack is empty.
                    Pad.Instance.DisplayPowerUp(outSprite);
                }
            }
        }

        public void CollectPowerUp(PowerUp powerUp)
        {
            collectedPowerUps.Push(powerUp);
            // Leaving the live list stops its updates until ActivateCollectedPowerUp puts it back.
            powerUps.Remove(powerUp);
            if (powerUp.Type == PowerUp.PowerUpType.WreckingBall)
            {
                numberOfWreckingBallPowerUpsCollected++;
            }

            Pad.Instance.DisplayPowerUp(powerUp.SpriteRenderer);
        }

        public bool ContainsPowerUpToDestroyUnbreakables()
        {
            if (numberOfWreckingBallPowerUpsCollected > 0) return true;

            // Otherwise any live wrecking ball, falling or active, counts.
            for (LinkedListNode<PowerUp> ptr = powerUps.First; ptr != null; ptr = ptr.Next)
            {
                if (ptr.Value.Type == PowerUp.PowerUpType.WreckingBall) return true;
            }

            return false;
        }

        public void PlayPowerUpPickUpSoundEffect()
        {
            powerUpPickUpAudioObject.Play();
        }

        public void PlayCoinsPickUpSoundEffect()
        {
            coinsPickUpAudioObject.Play();
        }

        public void PlayGemsPickUpSoundEffect()
        {
            gemPickUpAudioObject.Play();
        }

        public void DeactivateAllPowerUps()
        {
            Pad playerPad = Pad.Instance;
            if(playerPad.ShootingPad != null)
            {
                playerPad.ShootingPad.ForceDeactivate();
            }

            if(playerPad.ExpandPadPowerUp != null)
            {
                playerPad.ExpandPadPowerUp.ForceDeactivate();
            }

            // Walks backwards with the next node saved, since both Put and PowerUp_Deactivate
            // remove the current node. Level goals are put back directly; other power-ups revert
            // their balls first.
            powerUpsIterationNode = powerUps.Last;
            while (powerUpsIterationNode != null)
            {
                powerUpsIterationNodeNext = powerUpsIterationNode.Previous;
                if (powerUpsIterationNode.Value is LevelGoal) Put(powerUpsIterationNode.Value); else powerUpsIterationNode.Value.PowerUp_Deactivate();
                powerUpsIterationNode = powerUpsIterationNodeNext;
            }

            powerUps.Clear();

            // Collected power-ups go straight back to their stacks, then the pad slot and the
            // wrecking ball count are reset.
            while (collectedPowerUps.Count > 0)
            {
                Put(collectedPowerUps.Pop());
            }

            Pad.Instance.PowerUpSlotSpriteRenderer.sprite = null;
            numberOfWreckingBallPowerUpsCollected = 0;
        }
    }
}
