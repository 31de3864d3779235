using UnityEngine;

public class FastFlicker : MonoBehaviour {

  public float Amplitude = 1;
  public float Speed = 10;

  float phase;
  Vector3 pos0;

  void Start()
  {
    pos0=transform.localPosition;
  }

  void Update()
  {
    // Bobs between pos0 and pos0 + 2*Amplitude, never below the start position.
    transform.localPosition = pos0 + new Vector3( 0 , Amplitude * (Mathf.Sin(phase)+1), 0 );
    phase+=Speed*Time.deltaTime;

  }
}

public class MovementPoint : MonoBehaviour {

  public float Speed = 0.5f;
  public float Amplitude = 1;

  float phase;
  float phaseStep;

  void Start()
  {
    // The step is per second, so the cycle rate is Speed whatever the frame rate.
    phaseStep = Speed * Mathf.PI*2;
  }

  void Update()
  {
    transform.localPosition = new Vector3( 0 , Mathf.Sin(phase) * Amplitude, 0 );
    phase+=phaseStep*Time.deltaTime;
  }
}
