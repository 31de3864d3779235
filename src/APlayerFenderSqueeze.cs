/*
 * Runs the sustained loop and also steers the mixer parameter "FenderFilter" from intensity.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerFenderSqueeze : APlayerSustained
{
    public APlayerFenderSqueeze(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup) : base(aEFile, asChildOf, aMixGroup)
    { }

    public override void PlaySustained(float intensity)
    {
        base.PlaySustained(intensity);

        // Lerp clamps its factor, so with the ±10% jitter this gives 1500 at intensity 0, about
        // 2500 at 0.5 and at most 3500.
        float filterFrequency = Mathf.Lerp(1500f, 3500f, intensity * UnityEngine.Random.Range(0.9f, 1.1f));
        mixGroup.audioMixer.SetFloat("FenderFilter", filterFrequency);
    }

}
