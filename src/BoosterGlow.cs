/*
 * Spins a UI element a fixed amount about its z axis every frame and pulses its size by adding a
 * curve-driven offset to the scale captured at start.
 */
using UnityEngine;

public class BoosterGlow : MonoBehaviour
{
    [SerializeField] private float rotationSpeed;
    [SerializeField] private float scaleMultiplier = 1f;

    [SerializeField] private AnimationCurve scaleCurve;
    [SerializeField] private RectTransform rectTransform;

    private Vector3 baseScale;

    private void Start()
    {
        baseScale = rectTransform.localScale;
    }

    private void Update()
    {
        rectTransform.Rotate(new Vector3(0, 0, rotationSpeed));

        // PingPong sweeps the curve input from 0 to 1 and back once per second; for example, at
        // Time.time 1.25 the curve is sampled at 0.75.
        float scale = scaleCurve.Evaluate(Mathf.PingPong(Time.time, 1)) * scaleMultiplier;
        rectTransform.localScale = baseScale + new Vector3(scale, scale, scale);
    }
}
