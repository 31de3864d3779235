/*
 * Wraps one audio clip in an AudioSource that is created on first use, and keeps a shared static
 * list of players that want periodic updates. Play builds a child GameObject holding the source,
 * applies the stored AudioOptions, starts playback and registers the player. Subclasses override
 * Tick to reshape playback over time. ProcessAllActive is the scheduler entry point: it ticks
 * every registered player, drops those whose Tick returns zero, and returns how long to wait
 * before the next call.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class APlayer
{
    protected AEFile EFile;
    protected GameObject myParent;
    protected GameObject myLocObject;

    protected AudioSource audioSource;
    protected AudioMixerGroup mixGroup;

    private AudioOptions _opt = new AudioOptions();
    private float _vol = 1f;

    public APlayer(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup)
    {
        EFile = aEFile;
        myParent = asChildOf;
        mixGroup = aMixGroup;
    }

    public virtual void Play(float intensity = 1f)
    {
        // The source and its GameObject are created once per player and reused by later calls;
        // Stop does not destroy them.
        if (audioSource == null)
        {
            myLocObject = new GameObject();
            myLocObject.name = "Audio-" + EFile.Path;

            // With no parent, the object is placed at the scene root.
            myLocObject.transform.SetParent(myParent ? myParent.transform : null);

            audioSource = myLocObject.AddComponent<AudioSource>();
            audioSource.clip = EFile.clip;
            audioSource.outputAudioMixerGroup = mixGroup;
            // Options set before the first Play were only stored, so they are pushed onto the new
            // source here.
            _applyOptions(_opt);
        }

        // Calling Play on a running source does not restart it from the beginning.
        if (audioSource != null && !audioSource.isPlaying)
        {
            audioSource.Play();
        }

        // The list check keeps a player from being ticked twice in one pass.
        if (!Activeplayers.Contains(this))
        {
            Activeplayers.Add(this);
        }
    }

    private void _applyOptions(AudioOptions ao)
    {
        // Before the first Play there is no object yet, so options are only kept in _opt.
        if (myLocObject)
        {
            myLocObject.transform.localPosition = ao.Position;
            audioSource.spatialize = ao.Spatialize;
            audioSource.spatialBlend = ao.SpatialBlend;
            audioSource.minDistance = ao.MinDistance;
            audioSource.maxDistance = ao.MaxDistance;
            // Doppler is forced off whatever the options say.
            audioSource.dopplerLevel = 0f;
        }
    }
    public void ApplyOptions(){
        _applyOptions(_opt);
    }

    public void SetAudioOptions(AudioOptions ao)
    {
        _opt = ao;
        _applyOptions(_opt);
    }
    public AudioOptions GetAudioOptions()
    {
        return _opt;
    }

    public virtual void PlayPitched(float p)
    {
        // Play runs first so that the source exists before its pitch is set.
        Play(1f);
        audioSource.pitch = p;
    }

    public virtual void Mute()
    {
        // Unmute restores whatever volume the most recent Mute found.
        _vol = audioSource.volume;
        audioSource.volume = 0f;
    }
    public virtual void Unmute()
    {
        audioSource.volume = _vol;
    }
    public virtual void Stop()
    {
        Activeplayers.Remove(this);
        audioSource.Stop();
    }

    public virtual float Tick()
    {  // returns interval in seconds for reschedule
        // Returning 0 makes ProcessAllActive remove a plain player from the list after its first
        // pass.
        return 0f;
    }

    protected static List<APlayer> Activeplayers = new List<APlayer>();

    public static float ProcessAllActive()
    {
        List<APlayer> toDeactivate = null;

        // The result is capped at 1 second; for example, Ticks returning 0.1, 0.5 and 0 give 0,
        // and the third player is dropped.
        float minInterval = 1f;
        // Ticks run over a copy of the list, because a Tick may call Stop, which removes entries
        // from the live list.
        foreach (APlayer p in Activeplayers.ToArray())
        {
            float t = p.Tick();
            minInterval = Mathf.Min(minInterval, t);

            if (t <= 0.000001f)
            {
                if (toDeactivate == null) toDeactivate = new List<APlayer>();
                toDeactivate.Add(p);
            }
        }
        if (toDeactivate != null)
        {
            foreach (APlayer p in toDeactivate)
                Activeplayers.Remove(p);
        }

        return minInterval;
    }

}

public class AudioOptions
{
    /// <summary>
    /// Local position relative to the player's parent object.
    /// </summary>
    public Vector3 Position;
    public bool Spatialize;
    public float SpatialBlend;
	
	public float MinDistance = 10.0f;
	public float MaxDistance = 300.0f;
}
