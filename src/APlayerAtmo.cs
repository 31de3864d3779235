/*
 * Plays a random stretch of an ambient clip and shapes it through four mixer parameters that
 * follow a sustained intensity. The first PlaySustained starts the source, creates one LerpVal per
 * exposed mixer parameter and picks a random segment. Every call then retargets those values from
 * the intensity. Tick moves the LerpVals toward their targets and jumps to a new random segment
 * once playback passes the segment's end. Stop clears the init flag so the next PlaySustained
 * starts fresh.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerAtmo : APlayer
{
    private float interval = 1f;

    private float startPoint;
    private float endPoint;
    private float targetIntensity;

    private LerpVal fMidGain;
    private LerpVal fCutoff;
    private LerpVal fHipass;
    private LerpVal fSweep;

    private bool _init = true;

    public APlayerAtmo(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup) : base(aEFile, asChildOf, aMixGroup)
    {
    }

    public virtual void PlaySustained(float intensity)
    {
        if (_init)
        {
            Play(1f);
            fMidGain = new LerpVal(0f, 0f, mixGroup, "Atmo_fMid_Gain");
            fCutoff = new LerpVal(0f, 0f, mixGroup, "Atmo_fCutoff");
            fHipass = new LerpVal(1000f, 1000f, mixGroup, "Atmo_fHipass");
            fSweep = new LerpVal(460f, 460f, mixGroup, "Atmo_fSweep");

            audioSource.volume = 1f;
            _init = false;
            interval = 0.1f;
            _Randomize();
        }

        // Intensity is folded into 0..1; for example, 0.5 gives mid gain 1.45, sweep 450, cutoff
        // 0.7²·22000 = 10780 and hi-pass 250, while 1 opens the cutoff to 22000 and drops the
        // hi-pass to 0.
        targetIntensity = Mathf.Min(1f, Mathf.Abs(intensity));
        fMidGain.target = targetIntensity * 2.5f + 0.2f;
        // A positive speed makes the LerpVal wobble its target between low and high times the
        // target, and the wobble slows as the speed decays.
        fMidGain.speed = UnityEngine.Random.Range(0.3f, 0.5f) + 0.05f;
        fMidGain.high = 1.4f;
        fMidGain.low = 0.8f;

        fSweep.target = Mathf.Pow(targetIntensity, 2) * 200 + 400;
        fSweep.speed = targetIntensity * UnityEngine.Random.Range(0.3f, 0.5f) + 0.05f;
        fSweep.high = UnityEngine.Random.Range(1.5f, 4f);
        fSweep.low = 1f;
 
        fCutoff.target = Mathf.Pow(targetIntensity * 0.6f + 0.4f, 2) * 22000;
        fHipass.target = Mathf.Pow(1f-targetIntensity, 2) * 1000;
    }

    private void _Randomize()
    {
        float startFraction = UnityEngine.Random.Range(0f, 0.3f);
        // The segment starts in the first 30% of the clip and ends 20% to 70% of the clip later;
        // both points are clamped to at most two seconds before the clip's end.
        startPoint = _Position(startFraction);
        endPoint = _Position(UnityEngine.Random.Range(startFraction+0.2f, startFraction+0.7f));
        audioSource.time = startPoint;
    }

    private float _Position(float p)
    {
        return Mathf.Clamp(audioSource.clip.length * p, 0f, audioSource.clip.length - 2f);
    }

    public override void Stop()
    {
        base.Stop();
        _init = true;
    }

    public override float Tick()
    {  // returns interval in seconds for reschedule
        if (audioSource == null) return 1f;

        fMidGain.Run();
        fCutoff.Run();
        fHipass.Run();
        fSweep.Run();

        // Once playback is past the segment end, a new segment is chosen and the next tick is
        // requested in 0.1 s.
        if (audioSource.time > endPoint)
        {
            _Randomize();
            return 0.1f;
        }

        return interval;
    }
}
