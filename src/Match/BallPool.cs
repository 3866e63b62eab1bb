/*
 * Pools ball instances for the current pad skin: inactive balls wait on a stack, and active ones
 * sit in a linked list that Pull adds to and Put removes from. It also counts active instances
 * pulled as real balls. ApplyTheme must run before Pull, because it creates the collections and
 * prefills them from the skin's ball prefab. The clear and portal methods walk the active list
 * with shared static nodes, saving each next node first, because Put unlinks the current node.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.Match.VisualEffects;

namespace Titan.Match {
    public class BallPool : MonoBehaviour {
        const int PREFILL_CAPACITY = 15;
        static BallPool instance;
        Stack<Ball> stack;
        Ball prefab;
        PadSkin currentPadSkin;
        /// <summary>
        /// Counts active instances pulled with isBall true. Pull increments it and Put decrements
        /// it, using the ball's IsBall flag at return time.
        /// </summary>
        int numberOfBreakoutBalls = 0;
        LinkedList<Ball> activeBalls;

        static LinkedListNode<Ball> ballsIterationNode;
        static LinkedListNode<Ball> ballsIterationNodeNext;
        #region GetPropertys

        public static BallPool Instance { get { return instance; } }
        public LinkedList<Ball> ActiveBalls { get { return activeBalls; } }
        public float PrefabUniformScale { get { return prefab.transform.localScale.x; } }
        public float PrefabRadius { get { return prefab.SpriteRenderer.bounds.extents.x; } }
        public int NumberOfBreakoutBalls { get { return numberOfBreakoutBalls; } set { numberOfBreakoutBalls = value; } }
        #endregion
        void Awake() {
            instance = this;
        }
        /// <summary>
        /// The first call builds the collections and prefills them. A different skin returns every
        /// active ball, destroys the pooled ones and refills them from the new prefab. The same
        /// skin again does nothing.
        /// </summary>
        public void ApplyTheme(PadSkin padSkin) {
            if (currentPadSkin == null) {
                currentPadSkin = padSkin;
                prefab = padSkin.ball;
                activeBalls = new LinkedList<Ball>();
                stack = new Stack<Ball>();
                PrefillPool();
            } else if (currentPadSkin != padSkin) {
                ClearActiveBalls();
                ClearPool();
                currentPadSkin = padSkin;
                prefab = padSkin.ball;
                PrefillPool();
            }
        }
        void PrefillPool() {
            Ball t;

            // Each prefilled instance gets its constants, is reset to the prefab's scale and is
            // deactivated before being stacked.
            for (int i = 0; i < PREFILL_CAPACITY; i++) {
                t = Instantiate(prefab);
                t.transform.parent = transform;
                //create constants
                t.InitializeBallConstants();
                t.ResetBall(prefab.transform);
                t.gameObject.SetActive(false);

                stack.Push(t);
            }
        }
        public Ball Pull(Vector2 position, Vector2 direction, bool isBall = false, bool spawnOnPad = false, bool createInstanceOfMaterial = true) {
            Ball t;
            // An empty stack grows the pool with a new instance instead of failing.
            if (stack.Count == 0) {
                t = Instantiate(prefab);
                t.transform.parent = transform;
                t.InitializeBallConstants();
            } else {
                t = stack.Pop();
            }
            t.gameObject.SetActive(true);
            // InitializeBall runs after activation, and the trail is cleared after placement, so
            // no trail links the old and new positions.
            t.InitializeBall(position, direction, isBall, spawnOnPad, createInstanceOfMaterial);
            activeBalls.AddLast(t);
            t.TrailRenderer.Clear();
            if (isBall) {
                numberOfBreakoutBalls++;
            }
            return t;
        }

        public void Put(Ball ball) {
            ball.gameObject.SetActive(false);
            ball.ResetBall(prefab.transform);
            stack.Push(ball);
            // LinkedList.Remove searches by value, so its cost grows with the number of active
            // balls.
            activeBalls.Remove(ball);
            if (ball.IsBall) {
                numberOfBreakoutBalls--;
            }
        }

        public void ClearPool() {
            // Clearing the shared default material makes the next InitializeBallConstants copy it
            // from the new prefab.
            Ball.ClearDefaultBallMaterialInstance();
            while (stack.Count > 0) {
                Ball go = stack.Pop();
                Destroy(go.gameObject);
            }
        }

        public void ClearActiveBalls() {
            ballsIterationNode = activeBalls.First;
            while (ballsIterationNode != null) {
                // The next node is saved first, because Put removes the current node from
                // activeBalls.
                ballsIterationNodeNext = ballsIterationNode.Next;
                Put(ballsIterationNode.Value);
                ballsIterationNode = ballsIterationNodeNext;
            }
            activeBalls.Clear();
        }

        public void ClearActiveBalls(VisualEffect ballVanishEffect) {
            ballsIterationNode = activeBalls.First;
            while (ballsIterationNode != null) {
                ballsIterationNodeNext = ballsIterationNode.Next;
                Ball ball = ballsIterationNode.Value;
                // Only real balls show the vanish effect; other projectiles disappear without it.
                if (ball.IsBall) {
                    //play vanish eff at ball position
                    ballVanishEffect.Play(ball.transform.position);
                }
                Put(ball);
                ballsIterationNode = ballsIterationNodeNext;
            }
            activeBalls.Clear();
        }
        /// <summary>
        /// Applies the breakout interruption to every active ball. Each ball ignores the call
        /// unless it has used a portal.
        /// </summary>
        public void OnBorderPortalInteruptedByBreakout() {
            ballsIterationNode = activeBalls.First;
            while (ballsIterationNode != null) {
                ballsIterationNodeNext = ballsIterationNode.Next;
                ballsIterationNode.Value.OnBorderPortalInteruptedByBreakout();
                ballsIterationNode = ballsIterationNodeNext;
            }
        }
    }
}
