/*
 * Keeps a tiny loop of a clip playing while PlaySustained keeps being called; intensity chooses
 * where in the clip the loop sits and how loud it is. Each call resets the tick interval and jumps
 * into the loop in a random direction. Tick glides the loop position toward the latest intensity
 * and bounces the playhead between the bounds by negating the pitch. Once the position has settled
 * and no new call arrives, Tick stops the source and returns 0, so ProcessAllActive drops the
 * player.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerSustained : APlayer
{
    private float startPoint;
    private float endPoint;
    private float _pitch;
    private float _newpitch;
    private float interval;
    private float intervalStop;
    private float pitchApproach = 0.9f;
    private float loopLength = 0.1f;
    private bool forward = true;

    public float VolumeRange = 0.8f;
    public float Pitch = 1.0f;

    public APlayerSustained(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup) : base(aEFile, asChildOf, aMixGroup)
    {
    }

    public virtual void PlaySustained(float intensity)
    {
        Play(1f);
        
        // Intensity is folded into 0..1 and used as the position target.
        intensity = Mathf.Min(1f, Mathf.Abs(intensity));
        _newpitch = intensity;

        interval = 0.05f;
        // The interval grows by 1.1 per settled tick and soon passes this limit, so the sound ends
        // a tick or two after calls stop.
        intervalStop = interval * 1.1f;
        // For example, a VolumeRange of 0.8 with intensity 0.5 gives 0.6, while intensity 0 still
        // gives 0.2.
        audioSource.volume = intensity * VolumeRange + (1f-VolumeRange);

        _calc(true);
    }

    private void _calc(bool init)
    {
        // With pitchApproach 0.9, moving from 0 toward 0.5 gives 0.45 and then 0.495, which counts
        // as settled.
        _pitch += (_newpitch - _pitch) * pitchApproach;
        startPoint = _Position(_pitch * UnityEngine.Random.Range(0.9f, 1f));
        endPoint = startPoint + loopLength * (1f - _pitch * 0.5f);
        // The end bound stays 0.02 s inside the clip so forward play turns around before the clip
        // ends.
        if (endPoint >= audioSource.clip.length - 0.02f)
            endPoint = audioSource.clip.length - 0.02f;

        if (init)
        {
            forward = UnityEngine.Random.value > 0.5f;

            // The entry point lies 20% to 80% of the way between the bounds.
            audioSource.time = Mathf.Lerp(startPoint, endPoint, UnityEngine.Random.value * 0.6f + 0.2f);
            audioSource.pitch = forward ? Pitch : -Pitch;
        }
        else
        {
            // The playhead drifts 20% toward the new start instead of jumping.
            audioSource.time = audioSource.time + (startPoint - audioSource.time) * 0.2f;
        }
    }

    private float _Position(float p)
    {
        p = p * 0.96f + 0.02f;
        return (audioSource.clip.length - loopLength) * p;
    }

    public override float Tick()
    {  // returns interval in seconds for reschedule
        if (audioSource == null) return 1f;
               
        if (Mathf.Abs(_pitch - _newpitch) > 0.01f)
        {
            _calc(false);
        }
        else
        {
            interval *= 1.1f;
            if (interval > intervalStop)
            {
                audioSource.Stop();
                interval = 0f;
            }
        }

        if (forward)
        {
            if (audioSource.time > endPoint)
            {
                audioSource.pitch = -audioSource.pitch;
                endPoint = startPoint + loopLength * UnityEngine.Random.Range(0.8f, 1.2f);
                if (endPoint >= audioSource.clip.length - 0.02f)
                    endPoint = audioSource.clip.length - 0.02f;
                forward = false;
            }
        }
        else
        {
            if (audioSource.time < startPoint)
            {
                audioSource.pitch = -audioSource.pitch;
                forward = true;
            }
        }
        
        return interval;
    }
}
