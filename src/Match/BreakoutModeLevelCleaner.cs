/*
 * Makes standalone copies of the bricks left in the current level so that they can be animated off
 * screen. TransferRemainingBricksToCleaner pulls one pooled wrapper per surviving brick from the
 * nested BrickSpriteRendererPool, copying the brick's sprite, transform, sorting and shadow into
 * it. Subclasses prepare each wrapper in a hook and move it on every AnimationStep. The pool keeps
 * a stack of inactive wrappers and one instantiated material per brick type index, so a color
 * scheme recolors the copies only. Initialize must run first because it creates the pool and the
 * list, and ClearBreakoutModeLevelCleaner destroys the pooled objects and materials.
 */
using System.Collections.Generic;

using UnityEngine;



using Titan.GameStates;

using Titan.Managers;

using Titan.Misc;

using Titan.Match.VisualEffects;



namespace Titan.Match

{

    /// <summary>
    /// Holds the copies and calls the hooks but moves nothing itself; the On... methods are where
    /// subclasses animate each wrapper.
    /// </summary>
    public class BreakoutModeLevelCleaner : MonoBehaviour

    {

        // FIELDS



        private BrickSpriteRendererPool brickSpriteRendererPool;

        /// <summary>
        /// Wrappers now on screen, in the order TransferRemainingBricksToCleaner added them;
        /// AnimationStep walks this list and ClearBreakoutModeLevelCleaner returns them to the
        /// pool.
        /// </summary>
        protected List<BrickTypeAndSpriteRendererWrapper> brickWrappers;



        /// <summary>
        /// Last progress passed to AnimationStep, kept in a field so the hooks, which only receive
        /// a wrapper, can read it.
        /// </summary>
        protected float breakoutTransitionNormalizedTime;



        /// <summary>
        /// Guards Initialize so that a second call keeps the existing pool and list instead of
        /// replacing them.
        /// </summary>
        private bool isInitialized = false;



        // METHODS



        // a virtual method, because this is going to be overriden

        public virtual void Initialize ()

        {

            if (!isInitialized)

            {

                brickSpriteRendererPool = new BrickSpriteRendererPool();

                brickWrappers = new List<BrickTypeAndSpriteRendererWrapper>(112);



                isInitialized = true;

            }

        }



        // this method is implemented only in BreakoutModeLevelCleaner_BorderMagnet



        public virtual void AdjustToNarrowerAspectRatios ()

        {

        }


        // purpose of the whole sprite renderer pool is to prefill it with only the sprite renderers of bricks that are on the actual level



        public void PrefillPool (Brick brick, int count)

        {

            // specifying materials for all used brick types and creating sprite renderers in order to avoid Update Frame hickups

            brickSpriteRendererPool.PrefillMaterial(brick);



            // make an array...

            var brickWrappers = new BrickTypeAndSpriteRendererWrapper[count];



            // ...go through it and fill it with brick wrappers...

            for (int i = 0; i < count; i++)

            {

                // Each Pull pops a pooled wrapper when the stack has one and creates a new object
                // otherwise, so with k wrappers already pooled this loop creates max(0, count - k)
                // new ones.
                brickWrappers[i] = brickSpriteRendererPool.Pull(brick, transform);

            }



            // ...go through it again and put brick wrappers back into stack, this will increase number of wrappers in stack by count

            for (int i = 0; i < count; i++)

            {

                // Putting every one back deactivates them and leaves the stack with max(k, count)
                // wrappers; e.g. k = 2 and count = 5 pops 2, creates 3 and ends with 5 pooled.
                brickSpriteRendererPool.Put(brickWrappers[i]);

            }

        }



        /// <summary>
        /// Returns every listed wrapper to its stack and then empties the stacks, so the wrappers
        /// end up destroyed rather than kept; the materials are destroyed too, and the next
        /// PrefillMaterial or Pull instantiates fresh copies.
        /// </summary>
        public void ClearBreakoutModeLevelCleaner ()

        {

            // return all Sprite Renderer Wrappers to the pool

            for (int i = brickWrappers.Count, j = 0; j < i; j++)

            {

                brickSpriteRendererPool.Put(brickWrappers[j]);

            }

            // clear temporary list of sprite renderer wrappers

            brickWrappers.Clear();



            // clear stacks of sprite renderer wrappers in sprite renderer pool of BreakoutModeLevelCleaner

            brickSpriteRendererPool.ClearBrickSpriteRendererPool();

        }



        /// <summary>
        /// Makes one wrapper per non-null brick of the current level and skips Unstable bricks
        /// whose IsStable is false; each wrapper goes through OnTransferRemainingBricksToCleaner
        /// before it is added to brickWrappers.
        /// </summary>
        public void TransferRemainingBricksToCleaner ()

        {

            var level = LevelManager.Instance.CurrentLevel;



            // The scheme only reaches materials that already exist in the pool, so a brick type
            // needs a PrefillPool or PrefillMaterial call before this line to be recolored; a type
            // first instantiated by Pull in the loop below keeps its source material's look.
            brickSpriteRendererPool.ApplyBrickColorScheme(BrickPool.Instance.CurrentBrickTheme.BrickColorSchemes[LevelManager.Instance.CurrentBreakoutColorShemeIndex]);

            // Drops references to earlier wrappers without returning them to the pool; those went
            // back only if an AnimationStep with progress 1 ran for them.
            brickWrappers.Clear();



            var bricks = level.Bricks;



            foreach (var brick in bricks)

            {

                // Null entries in level.Bricks are skipped.
                if (brick != null)

                {

                    // do not transfer unstable bricks that have already been broken

                    if (brick.Type == BrickType.Unstable && !((Brick_Unstable)brick).IsStable)

                    {

                        continue;

                    }



                    // Pull copies the brick's current position, sprite, color and sorting, so the
                    // copy matches what is on screen at this moment.
                    var brickWrapper = brickSpriteRendererPool.Pull(brick, transform);



                    // The hook runs before the wrapper is listed and already sees the row, column
                    // and position that Pull set.
                    OnTransferRemainingBricksToCleaner(brickWrapper);



                    brickWrappers.Add(brickWrapper);

                }

            }

        }



        /// <summary>
        /// Called once per transferred wrapper; subclasses use it to set per-wrapper state such as
        /// sorting order or the chosen side.
        /// </summary>
        protected virtual void OnTransferRemainingBricksToCleaner (BrickTypeAndSpriteRendererWrapper brickWrapper)

        {

            // nothing to do on the base class

        }



        /// <summary>
        /// Runs one frame of the exit animation: it stores the progress for the hooks, calls
        /// OnBeforeAnimationStep once, then calls OnAnimationStep for each wrapper in list order;
        /// the subclasses treat 0 as the start and 1 as the end.
        /// </summary>
        public void AnimationStep (float breakoutTransitionNormalizedTime)

        {

            this.breakoutTransitionNormalizedTime = breakoutTransitionNormalizedTime;



            // Runs once before the per-wrapper loop, so values shared by all wrappers at this
            // progress are computed a single time.
            OnBeforeAnimationStep();



            int count = brickWrappers.Count;

            for (int i = 0; i < count; i++)

            {

                OnAnimationStep(brickWrappers[i]);

            }



            // Exact float comparison: wrappers are deactivated and returned to their stacks only
            // on a call with exactly 1f, so the final step must pass 1f and not a value merely
            // close to it.
            if (breakoutTransitionNormalizedTime == 1f)

            {

                for (int i = 0; i < count; i++)

                {

                    brickSpriteRendererPool.Put(brickWrappers[i]);

                }

            }

        }



        protected virtual void OnBeforeAnimationStep ()

        {

            // nothing to do on the base class

        }



        /// <summary>
        /// Called for every listed wrapper on every step, including BorderPortal and Dummy
        /// wrappers, whose spriteRenderer is null.
        /// </summary>
        protected virtual void OnAnimationStep (BrickTypeAndSpriteRendererWrapper brickWrapper)

        {

            // nothing to do on the base class

        }



        // NESTED CLASSES



        private class BrickSpriteRendererPool

        {

            // FIELDS



            // We do care about this incremental int-type correspondence. because <brickType> are being used as indices in <stacks> array

            private Stack<BrickTypeAndSpriteRendererWrapper>[] spriteRendererStacks;



            /// <summary>
            /// One instantiated material per brick type index, shared by every wrapper of that
            /// type; Stronger1Hp, Stronger2Hp and Stronger3Hp point at one instance, and Dummy
            /// never gets a material. The color scheme recolors this array.
            /// </summary>
            private Material[] brickTypeMaterials;



            /// <summary>
            /// BorderPortal wrappers draw four parts with these materials instead of
            /// brickTypeMaterials; the four are always instantiated and destroyed together.
            /// </summary>
            private Material borderPortalMaterial_Left;

            private Material borderPortalMaterial_Right;

            private Material borderPortalMaterial_LeftWave;

            private Material borderPortalMaterial_RightWave;



            // METHODS



            public BrickSpriteRendererPool ()

            {
                // Sizes both arrays, so every BrickType value cast to int must be below this or
                // indexing throws.
                int stackArraySize = 10;

                spriteRendererStacks = new Stack<BrickTypeAndSpriteRendererWrapper>[stackArraySize];

                for (int i = 0; i < stackArraySize; i++)
                {
                    spriteRendererStacks[i] = new Stack<BrickTypeAndSpriteRendererWrapper>();
                }



                brickTypeMaterials = new Material[stackArraySize];

            }



            /// <summary>
            /// Instantiates a copy of the brick's shared material once per type, so later scheme
            /// changes affect only the copies and not the source material; a type whose slot
            /// already holds a material is skipped.
            /// </summary>
            public void PrefillMaterial (Brick brick)

            {

                var brickType = brick.Type;



                // some manual optimization

                if (brickType == BrickType.Stronger1Hp || brickType == BrickType.Stronger2Hp || brickType == BrickType.Stronger3Hp)

                {

                    // Testing the incoming type's slot is enough because all three Stronger slots
                    // are filled together below.
                    if (brickTypeMaterials[(int) brickType] == null)

                    {

                        // instantiate the base (1Hp) Material of a Stronger brick, because all 3 Stronger types will be using the same one

                        var sharedMaterial = Material.Instantiate(brick.SpriteRenderer.sharedMaterial);



                        // set the instantiated material to represent all 3 stronger brick types

                        brickTypeMaterials[(int) BrickType.Stronger1Hp] = sharedMaterial;

                        brickTypeMaterials[(int) BrickType.Stronger2Hp] = sharedMaterial;

                        brickTypeMaterials[(int) BrickType.Stronger3Hp] = sharedMaterial;

                    }

                }

                else if (brickType == BrickType.BorderPortal)

                {

                    // Left stands for all four portal materials, since they are created together.
                    if (borderPortalMaterial_Left == null)

                    {

                        var borderPortal = (Brick_BorderPortal) brick;



                        borderPortalMaterial_Left = Material.Instantiate(borderPortal.LeftPortal.sharedMaterial);

                        borderPortalMaterial_Right = Material.Instantiate(borderPortal.RightPortal.sharedMaterial);



                        borderPortalMaterial_LeftWave = Material.Instantiate(borderPortal.LeftPortalWave.sharedMaterial);

                        borderPortalMaterial_RightWave = Material.Instantiate(borderPortal.RightPortalWave.sharedMaterial);

                    }

                }

                else if (brickType != BrickType.Dummy && brickTypeMaterials[(int) brickType] == null)

                {

                    brickTypeMaterials[(int) brickType] = Material.Instantiate(brick.SpriteRenderer.sharedMaterial);



                    // _SpawnProgress is set to 0 on the copy only, so the source Spawning material
                    // is unchanged.
                    if (brickType == BrickType.Spawning)

                    {

                        brickTypeMaterials[(int) brickType].SetFloat("_SpawnProgress", 0f);

                    }

                }

            }



            /// <summary>
            /// backgroundMaterial is optional; TransferRemainingBricksToCleaner omits it, so the
            /// level background texture is left as it is.
            /// </summary>
            public void ApplyBrickColorScheme (BrickColorScheme scheme, Material backgroundMaterial = null)

            {

                scheme.ApplyScheme(brickTypeMaterials, backgroundMaterial);

            }



            /// <summary>
            /// The stack comes from the wrapper's own brickType, so a wrapper always goes back to
            /// the stack of the type it was created for, and it is deactivated until the next Pull.
            /// </summary>
            public void Put (BrickTypeAndSpriteRendererWrapper brickWrapper)

            {

                int brickType = (int) brickWrapper.brickType;



                spriteRendererStacks[brickType].Push(brickWrapper);



                brickWrapper.gameObject.SetActive(false);

            }



            /// <summary>
            /// Prepares the type's material first so that a new wrapper can be given it, then
            /// reuses a pooled wrapper or builds one, and finally copies this brick's current look
            /// and placement into it.
            /// </summary>
            public BrickTypeAndSpriteRendererWrapper Pull (Brick brick, Transform parent)

            {

                PrefillMaterial(brick);



                var brickType = brick.Type;

                var spriteRenderer = brick.SpriteRenderer;

                var shadowSpriteRenderer = brick.ShadowSpriteRenderer;



                var stack = spriteRendererStacks[(int) brickType];

                BrickTypeAndSpriteRendererWrapper wrapper;



                // A reused wrapper keeps the child objects and random row and column it got when
                // created; only the per-brick values further down are refreshed.
                if (stack.Count > 0)

                {

                    wrapper = stack.Pop();

                    wrapper.gameObject.SetActive(true);

                }

                else

                {

                    var gameObject = new GameObject();



                    wrapper = gameObject.AddComponent<BrickTypeAndSpriteRendererWrapper>();

                    wrapper.brickType = brickType;



                    // Both callers pass the cleaner's own transform, so every wrapper hangs under
                    // the cleaner.
                    wrapper.transform.parent = parent;



                    // Dummy wrappers get no renderers and carry only their type, row, column and
                    // starting x.
                    if (wrapper.brickType == BrickType.Dummy)

                    {

                        wrapper.spriteRenderer = null;

                        wrapper.shadowSpriteRenderer = null;

                    }

                    else

                    {

                        if (wrapper.brickType == BrickType.BorderPortal)

                        {

                            var brickPortal = (Brick_BorderPortal) brick;



                            // The portal is rebuilt as two sprite children, each with a mesh child
                            // for its wave, copying the source's local transforms; the wave meshes
                            // are shared with the source through sharedMesh, not duplicated.
                            GameObject leftPortal = new GameObject();

                            leftPortal.transform.parent = wrapper.transform;

                            wrapper.leftPortalSpriteRenderer = leftPortal.AddComponent<SpriteRenderer>();



                            GameObject leftPortalWave = new GameObject();

                            leftPortalWave.transform.parent = leftPortal.transform;

                            leftPortalWave.AddComponent<MeshFilter>().sharedMesh = brickPortal.LeftPortalWave.gameObject.GetComponent<MeshFilter>().sharedMesh;

                            wrapper.leftPortalWaveMeshRenderer = leftPortalWave.AddComponent<MeshRenderer>();



                            GameObject rightPortal = new GameObject();

                            rightPortal.transform.parent = wrapper.transform;

                            wrapper.rightPortalSpriteRenderer = rightPortal.AddComponent<SpriteRenderer>();



                            GameObject rightPortalWave = new GameObject();

                            rightPortalWave.transform.parent = rightPortal.transform;

                            rightPortalWave.AddComponent<MeshFilter>().sharedMesh = brickPortal.RightPortalWave.gameObject.GetComponent<MeshFilter>().sharedMesh;

                            wrapper.rightPortalWaveMeshRenderer = rightPortalWave.AddComponent<MeshRenderer>();



                            leftPortal.transform.localPosition = brickPortal.LeftPortal.transform.localPosition;



                            leftPortalWave.transform.localPosition = brickPortal.LeftPortalWave.transform.localPosition;

                            leftPortalWave.transform.localRotation = brickPortal.LeftPortalWave.transform.localRotation;

                            leftPortalWave.transform.localScale = brickPortal.LeftPortalWave.transform.localScale;



                            rightPortal.transform.localPosition = brickPortal.RightPortal.transform.localPosition;



                            rightPortalWave.transform.localPosition = brickPortal.RightPortalWave.transform.localPosition;

                            rightPortalWave.transform.localRotation = brickPortal.RightPortalWave.transform.localRotation;

                            rightPortalWave.transform.localScale = brickPortal.RightPortalWave.transform.localScale;



                            wrapper.rightPortalSpriteRenderer.flipX = true;



                            wrapper.leftPortalSpriteRenderer.sprite = brickPortal.LeftPortal.sprite;

                            wrapper.rightPortalSpriteRenderer.sprite = brickPortal.RightPortal.sprite;



                            wrapper.leftPortalSpriteRenderer.sharedMaterial = borderPortalMaterial_Left;

                            wrapper.rightPortalSpriteRenderer.sharedMaterial = borderPortalMaterial_Right;



                            wrapper.leftPortalWaveMeshRenderer.sharedMaterial = borderPortalMaterial_LeftWave;

                            wrapper.rightPortalWaveMeshRenderer.sharedMaterial = borderPortalMaterial_RightWave;

                        }

                        else

                        {

                            wrapper.spriteRenderer = gameObject.AddComponent<SpriteRenderer>();

                        }



                        // A shadow child is made only if the brick has a shadow when the wrapper
                        // is created, and it sits under the wrapper so it moves with it.
                        if (shadowSpriteRenderer != null)

                        {

                            var shadowGameObject = new GameObject();

                            shadowGameObject.transform.parent = gameObject.transform;



                            wrapper.shadowSpriteRenderer = shadowGameObject.AddComponent<SpriteRenderer>();

                        }

                    }



                    // rows and columns for the stack are random, but are different for sprite renderer wrappers of the same brick type

                    // (this means that the way colors are going to fade-out might be different, but are going to fade-out the same everytime for specific brick type)

                    wrapper.randomColumn = Utility.Random.Next(0, 8);

                    // Set only here, at creation, so a reused wrapper keeps the same random row
                    // and column every time it is pulled.
                    wrapper.randomRow = Utility.Random.Next(0, 14);

                }



                // Portal wrappers take only the brick's position and which of its two sides are
                // active; they keep the rotation and scale they got at creation.
                if (wrapper.brickType == BrickType.BorderPortal)

                {

                    wrapper.transform.position = brick.transform.position;

                    var brickPortal = (Brick_BorderPortal) brick;



                    wrapper.leftPortalSpriteRenderer.gameObject.SetActive(brickPortal.LeftPortal.gameObject.activeSelf);

                    wrapper.rightPortalSpriteRenderer.gameObject.SetActive(brickPortal.RightPortal.gameObject.activeSelf);

                }

                else if (wrapper.brickType != BrickType.Dummy)

                {

                    // The root takes the sprite renderer's transform, not the brick's own, so any
                    // offset of the sprite inside the brick is kept.
                    wrapper.transform.position = spriteRenderer.transform.position;

                    wrapper.transform.rotation = spriteRenderer.transform.rotation;

                    wrapper.transform.localScale = spriteRenderer.transform.localScale;



                    wrapper.spriteRenderer.sprite = spriteRenderer.sprite;

                    wrapper.spriteRenderer.color = spriteRenderer.color;

                    // The type's shared copy from PrefillMaterial replaces the brick's material,
                    // which is why the color scheme shows on the wrapper.
                    wrapper.spriteRenderer.sharedMaterial = brickTypeMaterials[(int) brickType];



                    wrapper.spriteRenderer.sortingLayerID = spriteRenderer.sortingLayerID;

                    wrapper.spriteRenderer.sortingOrder = spriteRenderer.sortingOrder;



                    if (shadowSpriteRenderer != null)

                    {

                        // The shadow is copied in world space, and its material stays the brick's
                        // own shadow material, which the scheme does not touch.
                        wrapper.shadowSpriteRenderer.transform.position = shadowSpriteRenderer.transform.position;

                        wrapper.shadowSpriteRenderer.transform.rotation = shadowSpriteRenderer.transform.rotation;

                        wrapper.shadowSpriteRenderer.transform.localScale = shadowSpriteRenderer.transform.localScale;



                        wrapper.shadowSpriteRenderer.sprite = shadowSpriteRenderer.sprite;

                        wrapper.shadowSpriteRenderer.color = shadowSpriteRenderer.color;

                        wrapper.shadowSpriteRenderer.sharedMaterial = shadowSpriteRenderer.sharedMaterial;



                        wrapper.shadowSpriteRenderer.sortingLayerID = shadowSpriteRenderer.sortingLayerID;

                        wrapper.shadowSpriteRenderer.sortingOrder = shadowSpriteRenderer.sortingOrder;

                    }

                    else

                    {

                        wrapper.shadowSpriteRenderer = null;

                    }

                }



                // Refreshed on every pull; startingPosX is read after positioning, so for
                // non-Dummy wrappers it is the brick's x at transfer time, where BorderRail starts
                // its slide.
                wrapper.row = brick.BrickRow;

                wrapper.column = brick.BrickColumn;

                wrapper.startingPosX = wrapper.transform.position.x;



                return wrapper;

            }



            /// <summary>
            /// Destroys every wrapper still in the stacks, leaving wrappers that are out of the
            /// pool untouched, then destroys the instantiated materials and nulls their slots so
            /// the pool can be filled again from scratch.
            /// </summary>
            public void ClearBrickSpriteRendererPool ()

            {

                foreach (var stack in spriteRendererStacks)

                {

                    while (stack.Count > 0)

                    {

                        Destroy(stack.Pop().gameObject);

                    }

                }

                for (int i = 0; i < brickTypeMaterials.Length; i++)
                {
                    var material = brickTypeMaterials[i];

                    if (material != null)
                    {
                        Destroy(material);

                        // Stronger brick types share one material
                        for (int j = i; j < brickTypeMaterials.Length; j++)
                        {
                            // Scanning from i onward clears every slot that holds the same
                            // instance, so the shared Stronger material is destroyed once: the
                            // first of its three slots destroys it and nulls all three, and the
                            // other two then read null.
                            if (brickTypeMaterials[j] == material)
                            {
                                brickTypeMaterials[j] = null;
                            }
                        }
                    }
                }

                // Checking Left alone is enough because PrefillMaterial creates all four portal
                // materials together.
                if (borderPortalMaterial_Left != null)
                {
                    Destroy(borderPortalMaterial_Left);
                    Destroy(borderPortalMaterial_Right);
                    Destroy(borderPortalMaterial_LeftWave);
                    Destroy(borderPortalMaterial_RightWave);

                    borderPortalMaterial_Left = null;
                    borderPortalMaterial_Right = null;
                    borderPortalMaterial_LeftWave = null;
                    borderPortalMaterial_RightWave = null;
                }

            }

        }

    }

}
