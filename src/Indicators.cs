using UnityEngine;

public class FastFlicker : MonoBehaviour {

  public float Amplitude = 1;
  public float Speed = 10;

  float q;
  Vector3 pos0;

  void Start()
  {
    pos0=transform.localPosition;
  }

  void Update()
  {
    // Bobs between pos0 and pos0 + 2*Amplitude, never below the start position.
    transform.localPosition = pos0 + new Vector3( 0 , Amplitude * (Mathf.Sin(q)+1), 0 );
    q+=Speed*Time.deltaTime;

  }
}

public class MovementPoint : MonoBehaviour {

  public float Speed = 0.5f;
  public float Amplitude = 1;

  float q;
  float st;

  void Start()
  {
    // The step is per second, so the cycle rate is Speed whatever the frame rate.
    st = Speed * Mathf.PI*2;
  }

  void Update()
  {
    transform.localPosition = new Vector3( 0 , Mathf.Sin(q) * Amplitude, 0 );
    q+=st*Time.deltaTime;
  }
}
