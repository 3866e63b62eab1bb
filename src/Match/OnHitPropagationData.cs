/*
 * Carries a brick with a time offset and a strength weight, and recycles instances through a
 * static stack. Initialize must run before Put or Pull because the stack is null until then. Pull
 * reuses a stacked instance and overwrites its fields, or allocates a new one when the stack is
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Titan.Match
{
    public class OnHitPropagationData
    {
        public Brick brick;
        public float normalizedTimeOffset;
        public float propagationStrengthWeight;

        private static Stack<OnHitPropagationData> stack;
        private static bool isInitialized;
        public static bool IsInitialized => isInitialized;

        public OnHitPropagationData(Brick brick, float normalizedTimeOffset, float propagationWeight)
        {
            this.brick = brick;
            this.normalizedTimeOffset = normalizedTimeOffset;
            this.propagationStrengthWeight = propagationWeight;
        }


        public static void Initialize()
        {
            // 112 is only the initial capacity; the stack can grow beyond it.
            stack = new Stack<OnHitPropagationData>(112);
            isInitialized = true;
        }

        /// <summary>
        /// Fields are not cleared here, so a stacked instance still references its brick until it
        /// is pulled again.
        /// </summary>
        public static void Put(OnHitPropagationData data)
        {
            stack.Push(data);
        }

        public static OnHitPropagationData Pull(Brick brick, float normalizedTimeOffset, float propagationWeight)
        {
            OnHitPropagationData data;
            if (stack.Count > 0)
            {
                data = stack.Pop();
                data.brick = brick;
                data.normalizedTimeOffset = normalizedTimeOffset;
                data.propagationStrengthWeight = propagationWeight;
            }
            else
            {
                data = new OnHitPropagationData(brick, normalizedTimeOffset, propagationWeight);
            }
            return data;
        }

    }
}
