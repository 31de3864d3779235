/*
 * Decides when the player's boat has been berthed correctly inside this object's TriggerArea. The
 * tick coroutine checks once a second, in this order: boat inside the area, lateral distance and
 * heading, number of mounted lines, lines under tension, idle engines, then low speed and turn
 * rate. The first failing check shows a hint, but only when Signal.Fire for that hint returns
 * true. Passing every check fires "berth-done" and ends the coroutine. The limits can be loaded
 * from and saved to JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BerthWatch : MonoBehaviour, IJSONSerializer {

  public int LinesNeeded = 0;             // number of lines pulled correctly on boat to be valid
  public float RotationTolerance = 15f;
  public float LateralToleranz = 5f;
  public float MaxSpeed = 0.5f;           // max speed in real meters for proper berth
  public float TensionNeeded = 1f;        // Minimum tension on Rope for "Done" check

  TriggerArea         triggerArea;

  void Start()
  {
    triggerArea = GetComponent<TriggerArea>();
    // Start throws when the component is missing, so triggerArea is set before tick first uses it
    // two seconds later.
    if ( triggerArea == null )
      throw new Exception("BerthWatch needs a TriggerArea Component!");
  }

  void OnEnable()
  {
    // Disabling the component does not stop its coroutine, so a running check is ended first.
    StopCoroutine("tick");
    StartCoroutine("tick");
  }

  IEnumerator tick()
  {
    yield return new WaitForSeconds(2);

    BoatFloat bf  = Player.GetBoatFloat();
    Transform tPlayer = bf.transform;
    // The smoothed speed starts at twice MaxSpeed and moves 10% toward the measured speed each
    // second: with the boat at rest, 1.0 becomes 0.9, then 0.81.
    float     CurrSpeed = MaxSpeed*2;
    float     MaxSpeedWorld = WorldTool.Length_RealToWorld( MaxSpeed );
    while (true)
    {
      yield return new WaitForSeconds(1);
      
      try
      {
        if ( triggerArea.InsideMe.Contains( tPlayer.gameObject ))
        {
          CurrSpeed = CurrSpeed + (bf.rbody.velocity.magnitude - CurrSpeed) * 0.1f;
          float rotY = Mathf.Abs( bf.rbody.angularVelocity.y );
          Debug.Log( "CurrSpeed " + CurrSpeed + " / " + rotY );
          float distXZ = new Vector2(tPlayer.position.x - transform.position.x, tPlayer.position.z - transform.position.z).magnitude;
          // This is the boat's rotation relative to the berth, which _rotcheck tests.
          Quaternion relRot = Quaternion.Inverse( tPlayer.rotation ) * this.transform.rotation;
          if ( (distXZ < LateralToleranz) && _rotcheck( relRot ) )
          {
            List<Rope> lines = Player.GetMountedLines();
            if ( lines.Count >= LinesNeeded )
            {
              int num_linestraight = 0;
              foreach ( Rope l in lines )
              {
                float ten = l.GetTensionForce();
                Debug.Log( "rope " + l.labelId + " tension: " + ten );
                if ( ten > TensionNeeded )
                  ++ num_linestraight;
              }
              // Lines are checked twice: first that enough are mounted, then that enough of them
              // pull harder than TensionNeeded.
              if ( num_linestraight >= LinesNeeded )
              {
                if ( bf.EnginesAreIdle())
                {
                  // The turn-rate limit is a tenth of the speed limit in world units.
                  if ( CurrSpeed < MaxSpeedWorld && rotY < MaxSpeedWorld * 0.1f )
                  {
                    Signal.Fire( "berth-done" );
                    UIMessage.DisplayTop("berth.done", 5);
                    break;
                  }
                  else if ( Signal.Fire( "berth-speed-to-high", 60 ) ) 
                  {
                    UIMessage.DisplayTop( "berth.speed.high", 5 );
                  }
                } else if ( Signal.Fire( "berth-done-engine-off", 20 ) ) 
                {
                  UIMessage.DisplayTop( "berth.done.engine.off", 5 );
                }
              } else if ( Signal.Fire( "berth-lines-tension", 30 ) ) 
              {
                UIMessage.DisplayTop( "berth.lines.tension", 5 );
              }
            }
            else if ( Signal.Fire( "berth-lines-needed", 60 ) ) 
            {
              UIMessage.DisplayTop( "berth.lines.needed", 5, LinesNeeded.ToString() );
            }
          }
          else if ( Signal.Fire( "berth-stop", 120 ) ) 
          {
            UIMessage.DisplayTop( "berth.stop", 5 );
          }
        } 

      } catch (Exception e )
      {
        // Errors are logged and the check runs again on the next second.
        Debug.LogError( "CATCHED " + e );
      }
    }
  }

  /// <summary>
  /// Accepts a relative yaw within RotationTolerance of 0 or 180 degrees, so the boat may lie
  /// either way round. With a tolerance of 15, a yaw of 170 or 350 passes and 90 fails; the exact
  /// bounds are excluded.
  /// </summary>
  bool _rotcheck( Quaternion rot )
  {
    if ( rot.eulerAngles.y < 180+RotationTolerance )
      if ( rot.eulerAngles.y > 180-RotationTolerance )
        return true;

    if ( rot.eulerAngles.y < RotationTolerance || 
          rot.eulerAngles.y > 360-RotationTolerance )
      return true;

    return false;
  }

  public void OnReceiveJson( JSONNode N )
  {
    LinesNeeded = N["LinesNeeded"].AsInt;
    MaxSpeed = N["MaxSpeed"].AsFloat;
    LateralToleranz = N["LateralToleranz"].AsFloat;
    RotationTolerance = N["RotationTolerance"].AsFloat;
    // The JSON key LineTensionMinimum is stored in TensionNeeded.
    TensionNeeded = N["LineTensionMinimum"].AsFloat;
  }

  public void OnRequestJson( JSONNode N )
  {
    N["LinesNeeded"].AsInt = LinesNeeded;
    N["MaxSpeed"].AsFloat = MaxSpeed;
    N["LateralToleranz"].AsFloat = LateralToleranz;
    N["RotationTolerance"].AsFloat = RotationTolerance;
    N["LineTensionMinimum"].AsFloat = TensionNeeded;
  }

}
