/*
 * Pools VisualEffect instances, keyed by the instance id of the prefab they were copied from.
 * Awake registers the singleton and fills the pool with the configured number of copies of each
 * prefab. PlayVisualEffect takes a pooled copy or makes a new one, places and starts it, and
 * tracks it as playing. UpdateVisualEffectManager, called each frame from outside, sweeps every
 * 0.25 s, resetting effects that are no longer alive and returning them to their pool. Instance
 * stays null until Awake runs.
 */
using UnityEngine;
using System.Collections.Generic;
using Titan.Match.VisualEffects;

namespace Titan.Managers
{
  public class VisualEffectManager : MonoBehaviour
  {
    private static VisualEffectManager instance;

    [SerializeField]
    private VisualEffect[] visualEffectsToPreload;

    [SerializeField]
    private int[] visualEffectsToPreloadCount;

    private List<VisualEffect> playingVisualEffects;

    private Dictionary<int, List<VisualEffect>> visualEffectPool;

    private const float UPDATE_FREQUENCY = 0.25f;
    private float updateTimer;

    public static VisualEffectManager Instance
    {
      get
      {
        return instance;
      }
    }

    private void Awake()
    {
      instance = this;

      this.playingVisualEffects = new List<VisualEffect>(128);
      this.visualEffectPool = new Dictionary<int, List<VisualEffect>>(128);
      // Starting full means the first sweep happens once 0.25 s of deltaTime has built up through
      // update calls.
      this.updateTimer = UPDATE_FREQUENCY;

      this.PreloadVisualEffects();
    }

    private void PreloadVisualEffects()
    {
      for (int i = 0; i < visualEffectsToPreload.Length; i++)
      {
        for (int j = 0; j < visualEffectsToPreloadCount[i]; j++)
        {
          if (!visualEffectPool.ContainsKey(visualEffectsToPreload[i].GetInstanceID()))
          {
            visualEffectPool.Add(visualEffectsToPreload[i].GetInstanceID(), new List<VisualEffect>(64));
          }

          AddToPool(InstantiateVisualEffect(visualEffectsToPreload[i]));
        }
      }
    }

    private void InternalPlayVisualEffect(VisualEffect visualEffect, Vector3 position)
    {
      playingVisualEffects.Add(visualEffect);
      visualEffect.transform.position = position;
      visualEffect.StartVfx();
    }

    private VisualEffect InstantiateVisualEffect(VisualEffect visualEffect)
    {
      VisualEffect vfxInstance = Instantiate(visualEffect);
      // Stores the source prefab's id on the copy so AddToPool can find the right list later.
      vfxInstance.PrefabInstanceId = visualEffect.GetInstanceID();
      // Passing false keeps the prefab's local transform values instead of its world position.
      vfxInstance.transform.SetParent(transform, false);

      return vfxInstance;
    }

    private void AddToPool(VisualEffect visualEffect)
    {
      visualEffect.ResetVfx();
      visualEffectPool[visualEffect.PrefabInstanceId].Add(visualEffect);
    }

    public void PlayVisualEffect(VisualEffect visualEffect, Vector3 position)
    {
      VisualEffect selectedVisualEffectInstance;

      List<VisualEffect> poolList;
      bool poolHasPrefab = visualEffectPool.TryGetValue(visualEffect.GetInstanceID(), out poolList);

      if (poolHasPrefab)
      {
        if (poolList.Count > 0)
        {
          // Takes the last element so the removal needs no shifting.
          selectedVisualEffectInstance = poolList[poolList.Count - 1];
          poolList.RemoveAt(poolList.Count - 1);
        }
        else
        {
          selectedVisualEffectInstance = InstantiateVisualEffect(visualEffect);
        }
      }
      else
      {
        // An unseen prefab gets an empty list now, so its instance has somewhere to return when it
        // finishes.
        visualEffectPool.Add(visualEffect.GetInstanceID(), new List<VisualEffect>(64));
        selectedVisualEffectInstance = InstantiateVisualEffect(visualEffect);
      }

      InternalPlayVisualEffect(selectedVisualEffectInstance, position);
    }

    public void UpdateVisualEffectManager()
    {
      updateTimer -= Time.deltaTime;

      if (updateTimer <= 0.0f)
      {
        updateTimer = UPDATE_FREQUENCY;

        for (int i = 0; i < playingVisualEffects.Count; i++)
        {
          if (!playingVisualEffects[i].IsAlive())
          {
            AddToPool(playingVisualEffects[i]);
            playingVisualEffects.RemoveAt(i);
            // Steps back because RemoveAt moved the next element into slot i, and it must still be
            // checked.
            i--;
          }
        }
      }
    }
  }
}
