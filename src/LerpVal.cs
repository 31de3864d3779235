/*
 * Eases a float toward a target by a tenth of the remaining gap on each Run, and can push the
 * result into an exposed AudioMixer parameter. A positive speed adds a sine wobble that scales the
 * target between low and high times itself.
 */
using UnityEngine;

public class LerpVal
{
    public float curr;
    public float target;
    public float low, high, speed;
    private float _wobbledTarget;
    private float _phase;
    public float lerpValue = 0.1f;

    private string mixParam;
    private UnityEngine.Audio.AudioMixerGroup mixGroup;

    public LerpVal(float _curr, float _target)
    {
        curr = _curr;
        target = _target;
    }

    public LerpVal(float _curr, float _target, UnityEngine.Audio.AudioMixerGroup _mixGroup, string _mixParam)
    {
        curr = _curr;
        target = _target;
        mixGroup = _mixGroup;
        mixParam = _mixParam;
    }

    public void Run()
    {
        if (speed > 0f)
        {
            // Callers that set speed must also set low and high, because both default to 0 and
            // would pull the target to 0.
            _wobbledTarget = target * Mathf.Lerp(low, high, Mathf.Sin(_phase) * 0.5f + 0.5f);
            _phase += speed;
            // Speed shrinks by 1% per Run, so the wobble slows but does not stop.
            speed *= 0.99f;
        }
        else
        {
            _wobbledTarget = target;
        }

        float d = _wobbledTarget - curr;
        if (Mathf.Abs(d) > 0.01f)
        {
            // For example, moving from 0 toward 1000 gives 100, 190, 271; gaps of 0.01 or less are
            // left as they are.
            curr = curr + d * lerpValue;
            // Instances built with the two-argument constructor have no parameter name and only
            // track curr.
            if (mixParam != null)
            {
                mixGroup.audioMixer.SetFloat(mixParam, curr);
            }
        }
    }
}
