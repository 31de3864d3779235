/*
 * Simulates an engine by looping a short window of a clip; the requested pitch moves the window's
 * position in the clip rather than the playback rate. PlayPitched sets a target, and each call to
 * _calc moves the current pitch 10% of the way toward it and places the window there. Tick keeps
 * calling _calc until the two agree within 0.01, and bounces the playhead inside the window by
 * negating the source pitch. Stop only sets a flag; Tick then fades the sound and calls the base
 * Stop.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerMotor : APlayer
{
    private float startPoint;
    private float endPoint;
    private float _pitch;
    private float _newpitch;
    private float pitchApproach = 0.1f;
    private float loopLength = 0.2f;
    private bool forward = true;
    private bool _stop;

    private float interval = 0.5f;

    public APlayerMotor(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup) : base(aEFile, asChildOf, aMixGroup)
    {
    }

    private float _pitchToPosition(float pitch) {
        pitch = pitch * 0.96f + 0.02f;
        // Maps 0..1 to 2%..98% of the clip length minus the loop length; for example, a 10 s clip
        // at 0.5 starts at 4.9 s.
        return (audioSource.clip.length - loopLength) * pitch;
    }

    public override void PlayPitched(float p)
    {
        if (p <= 0.001f)
        {
            // A near-zero request does not start a silent player, but it still updates a running
            // one.
            if (audioSource == null || !audioSource.isPlaying) return;
        }

        Play(1f);
        _stop = false;
        p = Mathf.Abs(p);

        // For example, p = 0.5 targets about 0.59 and sets the volume to 0.6.
        _newpitch = Mathf.Pow(p, 0.75f);

        audioSource.volume = p * 0.8f + 0.2f;
        audioSource.pitch = 1f;

        _calc();
    }

    public override void Stop()
    {
        _stop = true;
    }

    private void _calc()
    {
        _pitch += (_newpitch - _pitch) * pitchApproach;
        startPoint = _pitchToPosition(_pitch);
        // A higher pitch shortens the window: at 0.5 it is 0.15 s instead of 0.2 s.
        endPoint = startPoint + loopLength * (1f - _pitch * 0.5f);

        audioSource.time = startPoint;
        audioSource.pitch = Mathf.Abs(audioSource.pitch);
        forward = true;
    }

    public float GetPitch()
    {
        // Values of 0.05 or less are reported as 0.
        return _pitch > 0.05f ? _pitch : 0f;
    }

    public override float Tick()
    {  // returns interval in seconds for reschedule
        if (audioSource == null) return 1f;

        if (_stop)
        {
            // Each tick scales pitch and volume by 0.8; starting from pitch 1, it takes 11 ticks
            // to reach 0.1 or less, and the next tick stops the player.
            if (Mathf.Abs(audioSource.pitch) <= 0.1f)
                base.Stop();
            else
            {
                audioSource.pitch *= 0.8f;
                audioSource.volume *= 0.8f;
            }
        }

        if (Mathf.Abs(_pitch - _newpitch) > 0.01f)
        {
            _calc();
            interval = 0.1f;
        }
        else
        {
            interval = 0.2f;
        }

        if (forward)
        {
            if (audioSource.time > endPoint)
            {
                audioSource.pitch = -audioSource.pitch;
                endPoint = startPoint + loopLength * UnityEngine.Random.Range(0.8f, 1.2f);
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
