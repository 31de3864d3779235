/*
 * Sets up and drives the game's sound players and mixer parameters. Start builds one player per
 * sample, each routed to its mixer group. It then fades the master volume in, restores the saved
 * group volumes and starts AudioTicker, which calls APlayer.ProcessAllActive repeatedly at
 * whatever interval that call returns. Other code reaches the component through the static
 * Instance and the Play methods, which clamp or map gameplay values into an intensity before
 * handing them to the players. Start must have run before those methods are called, since the
 * players are null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
  public GameObject         Player;

  public AudioMixerGroup    AMaster;
  public AudioMixerGroup    AGroupEngine;
  public string             EngineFilterParameter;

  public AudioMixerGroup    AGroupSfx;
  public AudioMixerGroup    AGroupFender;
  public AudioMixerGroup    AGroupCrash;
  public AudioMixerGroup    AGroupScratch;
  public AudioMixerGroup    AGroupAtmo;


  // Hold all the samples
  public string[] Samples;

  // List of all motors, first is prop-motor  
  public List<APlayerMotor> Motors = new List<APlayerMotor>();
  public APlayerAttacked    Clack;
  public APlayerAttacked    TransmissionFail;
  public APlayerSustained   Fender;
  public APlayerSustained   Scratch;
  public APlayerCrash       Crash1;
  public APlayerAtmo        Water1;
  public APlayerLooping     Thruster;
  public GameObject         WindOriginObject;


  public float MaxWindSpeed = 40;
  public float EngineFilterLow = 2000;
  public float EngineFilterHigh = 4000;

  public static AudioManager Instance { get; private set; }

  void Start()
  {
    Instance = this;
    // The first call has no fade and sets -80 at once, so the two-second fade always starts from
    // silence.
    SetMasterVolume(-80,0);
    SetMasterVolume(0,2);

    AudioOptions opt;

    // Instantiate Player for looping motor prop sound
    APlayerMotor am = new APlayerMotor(new AEFile(Samples[0]), Player, AGroupEngine );
    Motors.Add( am);

    //Instanciate player for short attack clack sound
    Clack = new APlayerAttacked(new AEFile(Samples[1]), Player, AGroupSfx, 0.06f);

    // Instanciate player for errors and fails
    TransmissionFail = new APlayerAttacked(new AEFile(Samples[2]), Player, AGroupSfx, 0.58f);

    // Instanciate player for fender squeeze
    this.Fender = new APlayerFenderSqueeze(new AEFile(Samples[3]), null, AGroupFender);
    Fender.VolumeRange = 0.9f;
    opt = new AudioOptions();
    opt.Spatialize = true;
    opt.SpatialBlend = 0.4f;
    Fender.SetAudioOptions(opt);

    // Instanciate player for collisions + scratches
    this.Crash1 = new APlayerCrash(new AEFile(Samples[4]), null, AGroupCrash, 0f);
    opt = new AudioOptions();
    opt.Spatialize = true;
    opt.SpatialBlend = 0.4f;
    Crash1.SetAudioOptions(opt);

    // Instanciate player for scratches
    this.Scratch = new APlayerScratch(new AEFile(Samples[6]), null, AGroupScratch);
    opt = new AudioOptions();
    opt.Spatialize = true;
    opt.SpatialBlend = 0.4f;
    Scratch.SetAudioOptions(opt);

    // Instanciate player for wind sound
    this.Water1 = new APlayerAtmo(new AEFile(Samples[7]),  WindOriginObject, AGroupAtmo);
    opt = new AudioOptions();
    opt.Spatialize = true;
    opt.SpatialBlend = 0.4f;
    Water1.SetAudioOptions(opt);

    // Instanciate player for Thruster Motor
    this.Thruster = new APlayerLooping(new AEFile(Samples[8]),  Player, AGroupSfx, 0.15f, 0.82f); 
    opt = new AudioOptions();
    opt.Spatialize = true;
    opt.SpatialBlend = 0.4f;
    this.Thruster.SetAudioOptions(opt);

    StartCoroutine( AudioTicker() );
    
    AppControl.onNotification += AppControl_OnNotification;
    // Set volume from preferences
    float volume;
    // The current mixer value is read first and used as the default, so a group with no saved
    // preference keeps its mixer setting.
    AMaster.audioMixer.GetFloat("VolumeAtmo",out volume );
    AMaster.audioMixer.SetFloat("VolumeAtmo", Preferences.GetFloat("VolumeAtmo", volume ));
    AMaster.audioMixer.GetFloat("VolumeEngine",out volume );
    AMaster.audioMixer.SetFloat("VolumeEngine", Preferences.GetFloat("VolumeEngine", volume ));
  }

  private void AppControl_OnNotification(AppControl.AppMessage message)
  {
    try
    {
      switch (message)
      {
        case AppControl.AppMessage.SimulationPaused:
          break;
        case AppControl.AppMessage.SimulationResumed:
          break;
        case AppControl.AppMessage.GameEnded:
          // The first motor is the propeller motor, and only it is stopped when the game ends.
          if (Motors.Count > 0)
            Motors[0].Stop();
          break;
        default:
          break;
      }

    }
    catch (Exception e){ }
  }

  public void SetMasterVolume( float v, float fade=0)
  {
    if ( fade > 0 )
      StartCoroutine( _fade( v, "MasterVolume", fade ));
    else
      AMaster.audioMixer.SetFloat("MasterVolume",v);
  }

  /// <summary>
  /// The step size is fixed on the first pass from the starting gap: fading from -80 to 0 over 2
  /// seconds gives 80 / 2 * 0.1 = 4 per 0.1-second tick. Once the remaining gap is no larger than
  /// one step, the loop stops and the exact target is set.
  /// </summary>
  IEnumerator _fade( float target, string param, float time )
  {
    float _step = 0f;
    float _interval = 0.1f;
    float _d;
    do {
      float _v;
      AMaster.audioMixer.GetFloat(param,out _v);
      _d = target-_v;
      if (_step <=0) {
        _step = Mathf.Abs(_d)/time * _interval;
      }
      AMaster.audioMixer.SetFloat(param,_v+(_d>0?_step:-_step));
      yield return new WaitForSeconds(_interval);
    } while( Mathf.Abs(_d) > _step );
    AMaster.audioMixer.SetFloat(param,target);
  }

  public void PlayAtmoForWindSpeed( float v )
  {
    // Wind speed is divided by MaxWindSpeed and capped at 1; with the default of 40, a speed of 20
    // plays at 0.5.
    Water1.PlaySustained(Mathf.Min(v/MaxWindSpeed,1));
  }

  public void PlayMotorDamaged()
  {
    Motors[0].Stop();
  }

  public void PlayThruster( bool isOn )
  {
    if ( isOn )
    {
      this.Thruster.PlaySustained( 1 );
    }
    else
    {
      this.Thruster.Stop( );
    }
  }

  public void PlayMotor( float speed )
  {
    // Mathf.Lerp clamps speed to 0..1, so the engine filter stays between EngineFilterLow and
    // EngineFilterHigh; with the defaults, a speed of 0.5 gives 3000.
    Motors[0].PlayPitched( speed );
    AGroupEngine.audioMixer.SetFloat(
      EngineFilterParameter,
      Mathf.Lerp(
        EngineFilterLow,
        EngineFilterHigh, 
        speed
      )
    );
  }

  public void StopMotor()
  {
    Motors[0].Stop();
  }

  // intensity=impact-speed
  public void PlayClack( float intensity )
  {
    Clack.Play( Mathf.Clamp(intensity,0,1) );
  }

  // intensity=impact-speed
  public void PlayTransmissionFail( float intensity )
  {
    // The impact is scaled by ten times the motor's current pitch before clamping, so the fail
    // sound grows louder with engine speed.
    intensity *= Motors[0].GetPitch()*10;
    TransmissionFail.Play( Mathf.Clamp(intensity,0,1) );
  }

  // intensity=pressure
  public void PlayFenderSqueeze( float intensity, Vector3 position )
  {
    // The position is written into the player's options and applied before playing, so the sound
    // comes from the contact point.
    Fender.GetAudioOptions().Position = position;
    Fender.ApplyOptions();
    // Squeeze intensity is capped at 0.9 but has no lower limit.
    intensity = Mathf.Min(intensity, 0.9f);
    Fender.PlaySustained( intensity );
  }

  // intensity=impact-speed
  public void PlayCrash( float intensity, Vector3 position  )
  {
    Crash1.GetAudioOptions().Position = position;
    Crash1.ApplyOptions();
    Crash1.Play( Mathf.Clamp(intensity,0,1) );
  }

  // intensity=speed
  public void PlayScratch( float intensity, Vector3 position )
  {
    Scratch.GetAudioOptions().Position = position;
    Scratch.ApplyOptions();
    Scratch.PlaySustained( intensity );
  }

  void OnDestroy()
  {
    Instance = null;
    AppControl.onNotification -= AppControl_OnNotification;
  }

  IEnumerator AudioTicker()
  {
    float interval = 1.0f;
    while ( true )
    {
      // Real-time waiting keeps audio processing going even when Time.timeScale is changed or
      // zero. If processing throws, the error is logged and the previous interval is kept.
      yield return new WaitForSecondsRealtime( interval );
      try {
        interval = APlayer.ProcessAllActive();
      } catch ( Exception e )
      {
        Debug.LogError( e );
      }
    }
  }
}
