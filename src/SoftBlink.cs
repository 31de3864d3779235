/*
 * Pulses a RawImage's alpha along a sine wave between its starting alpha and LowAlpha while
 * keeping its RGB fixed; Start captures the colour and range, and OnEnable resets the phase.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SoftBlink : MonoBehaviour
{
    public RawImage Target;
    public float LowAlpha;
    public float Frequency = 1;

    private float alpha;
    private float range;
    private float phase;
    private float phaseStep;
    private Color color;

    // Start is called before the first frame update
    void Start()
    {
        color = Target.color;
        alpha = Target.color.a;
        range = alpha - LowAlpha;
    }

    private void OnEnable()
    {
        phase = 0;
        phaseStep = Time.deltaTime * Frequency * (float)Math.PI * 2;
    }

    // Update is called once per frame
    void Update()
    {
        // Sine is mapped to 0..1; e.g. alpha 1 and LowAlpha 0.2 give range 0.8, so alpha swings
        // from 1 down to 0.2.
        Target.color = new Color(color.r,color.g,color.b,alpha - (Mathf.Sin(phase) * 0.5f + 0.5f) * range);
        phase += phaseStep;
    }
}
