/*
 * Each physics step, moves and turns this object smoothly toward a point behind and above a
 * target. Escape quits the application.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public float distance = 3f;
    public float height = 3f;
    public float damping = 5f;
    public bool smoothRotation = true;
    public float rotationDamping = 10f;

    void FixedUpdate()
    {
        // The point is height units up and distance units behind the target, along the target's
        // own axes.
        Vector3 wantedPosition = target.TransformPoint(0, height, -distance);
        // Covers a fraction of the remaining gap each step. For example, 0.02 × 5 closes 10% of
        // it.
        transform.position = Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime * damping);

        if (smoothRotation)
        {
            Quaternion wantedRotation = Quaternion.LookRotation(target.position - transform.position, target.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, wantedRotation, Time.deltaTime * rotationDamping);
        }
        else
        {
            transform.LookAt(target, target.up);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
