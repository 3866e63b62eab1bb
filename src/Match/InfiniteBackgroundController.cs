/*
 * Drives the level background's material. A normalized offset, applied only after it changes,
 * scrolls the main texture vertically and blends between the previous and current background
 * colours. UpdateBackgroundLogic animates a second, time-based offset vector every call.
 */
using UnityEngine;

namespace Titan.Match
{
  public class InfiniteBackgroundController : MonoBehaviour
  {
    private Material backgroundMaterial;
    private float normalizedOffset;
    private bool normalizedOffsetHasChanged;
    private Color backgroundColor;
    private Color backgroundColorOld;

    //Cached property.
    private int offset2_PropertyId;

    private void Awake()
    {
      // Renderer.material gives this renderer its own material instance, so changes here do not
      // alter the shared asset.
      backgroundMaterial = GetComponent<Renderer>().material;
      normalizedOffset = 0.0f;
      normalizedOffsetHasChanged = false;
      backgroundColor = Color.black;
      backgroundColorOld = Color.black;

      //Cache property
      offset2_PropertyId = Shader.PropertyToID("_Offset2");
    }

    private void OnDestroy()
    {
      if(backgroundMaterial != null)
      {
        Destroy(backgroundMaterial);
      }
    }

    public void ApplyBackgroundMaterialToBrickTheme(BrickTheme bt)
    {
      bt.ApplyBackgroundMaterial(backgroundMaterial);
    }

    public void SetNormalizedOffset(float normalizedOffset)
    {
      // Set when the value differs and kept until ProgressToNewBackground applies it, so repeating
      // the same value does not cancel a pending change.
      normalizedOffsetHasChanged = normalizedOffsetHasChanged || this.normalizedOffset != normalizedOffset;
      this.normalizedOffset = normalizedOffset;
    }

    public void ProgressToNewBackground(Pad padInstance)
    {
      if(normalizedOffsetHasChanged)
      {
        backgroundMaterial.mainTextureOffset = new Vector2(0.0f, normalizedOffset);
        normalizedOffsetHasChanged = false;

        // An offset of 0.5 gives the colour halfway between the old and new backgrounds.
        BrickPool.Instance.CurrentBrickTheme.ApplyBackgroundColor(Color.Lerp(backgroundColorOld, backgroundColor, normalizedOffset), padInstance);
      }
    }

    public void UpdateBackgroundLogic()
    {
      float t = Time.time * 0.05f;
      // t rises by 0.05 per second, so each component repeats every 20 s or so; C# % keeps the
      // sign, so the negative components stay within (-1, 0].
      backgroundMaterial.SetVector(offset2_PropertyId, new Vector4((t) % 1.0f, (t + normalizedOffset) % 1.0f, (-t * 1.1f) % 1.0f, (-t + normalizedOffset) % 1.0f));
    }

    public void SetNewBackgroundColor(Color color)
    {
      // The current colour becomes the start point of the blend.
      backgroundColorOld = backgroundColor;
      backgroundColor = color;
    }
  }
}
