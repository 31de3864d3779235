/*
 * Ping-pongs playback between two fractions of a clip by flipping the pitch sign whenever the
 * playhead crosses a bound. PlaySustained starts the clip from 0 going forward, or, if the clip is
 * already playing, turns it backward and re-registers it for ticks. Either way it recomputes the
 * bounds from loopStart and loopEnd. Tick reverses direction at the bounds. Stop jumps to the end
 * bound, sets the direction to forward and leaves the list, so no further reversals happen.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class APlayerLooping : APlayer
{
    private State state;
    private float startPoint;
    private float endPoint;
    private float loopStart;
    private float loopEnd;
    private float interval;

    /// <summary>
    /// The bounds are fractions of the clip length; the defaults 0 and 1 loop the whole clip.
    /// </summary>
    public APlayerLooping(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup, float aloopStart=0, float aloopEnd=1f) : base(aEFile, asChildOf, aMixGroup)
    {
        loopStart = aloopStart;
        loopEnd = aloopEnd;
    }

    public virtual void PlaySustained(float intensity)
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            state = State.Backward;

            // A negative pitch makes the AudioSource play backwards.
            audioSource.pitch = - Mathf.Abs(audioSource.pitch);

            if (!Activeplayers.Contains(this))
                Activeplayers.Add(this);
        }

        if (audioSource == null || !audioSource.isPlaying)
        {
            Play(1f);
            // Fresh playback always starts at the clip's beginning, regardless of loopStart.
            audioSource.time = 0;
            state = State.Forward;
        }

        
        interval = 0.1f;
        audioSource.volume = 1f;

        _calc();
    }


    public override void Stop()
    {
        // From endPoint the clip plays on forward without being ticked again.
        audioSource.time = endPoint;
        audioSource.pitch = Mathf.Abs(audioSource.pitch);
        state = State.Stopping;

        Activeplayers.Remove(this);
    }

    private void _calc()
    {
        startPoint = _Position(loopStart);
        endPoint = _Position(loopEnd);
    }

    private float _Position(float p) {
        return audioSource.clip.length * p;
    }


    public override float Tick()
    {  // returns interval in seconds for reschedule
        if (audioSource == null) return 1f;


        switch (state)
        {
            case State.Forward:
                if (audioSource.time > endPoint)
                {
                    audioSource.pitch = -audioSource.pitch;
                    state = State.Backward;
                }
                break;
            case State.Backward:
                if (audioSource.time < startPoint)
                {
                    audioSource.pitch = -audioSource.pitch;
                    state = State.Forward;
                }
                break;
        }

        return interval;
    }

    /// <summary>
    /// Stopping matches no case in Tick, so a stopping player is left alone.
    /// </summary>
    private enum State { Forward, Backward, Stopping }
}
