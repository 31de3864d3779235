/*
 * A sustained loop that always plays at full volume, with a lower, intensity-dependent playback
 * rate and the mixer parameter "ScratchFilter" driven by intensity.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerScratch : APlayerSustained
{

    public APlayerScratch(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup) : base(aEFile, asChildOf, aMixGroup){
        // With a VolumeRange of 0, the base volume formula gives 1 at every intensity.
        VolumeRange = 0.0f;
    }

    public override void PlaySustained(float intensity)
    {
        // Pitch is set before the base call so the new direction uses it: intensity 0 gives
        // 0.5–0.6, and intensity 1 gives 0.25–0.3.
        Pitch = UnityEngine.Random.Range(0.5f, 0.6f) * (1f - intensity * 0.5f);

        base.PlaySustained(intensity);

        float filterFrequency = Mathf.Lerp(4000, 14000, intensity * UnityEngine.Random.Range(0.9f, 1.1f));
        mixGroup.audioMixer.SetFloat("ScratchFilter", filterFrequency);
    }

}
