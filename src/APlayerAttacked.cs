/*
 * Plays a one-shot clip whose start point depends on intensity, so weaker hits begin further into
 * the clip.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerAttacked : APlayer
{
    private float AttackWindow;
    public APlayerAttacked(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup, float AttackWindowSeconds) : base(aEFile, asChildOf, aMixGroup)
    {
        AttackWindow = AttackWindowSeconds;
    }

    public override void Play(float intensity = 1.0f)
    {
        // Zero or negative intensity plays nothing.
        if (intensity > 0f)
        {
            base.Play(intensity);
            if (AttackWindow <= 0.001f)
                AttackWindow = audioSource.clip.length-0.001f;
            // For example, a 2 s window with intensity 0.25 starts at 1.5 s, and intensity 1
            // starts at 0.
            float st = AttackWindow * (1f - intensity);
            if (st < audioSource.clip.length)
                audioSource.time = st;
            else
                audioSource.Stop();
        }
    }

}
