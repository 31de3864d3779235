/*
 * Serializable struct pairing a physics material with a scale and a threshold.
 */
using System;
using UnityEngine;


[Serializable]
public struct CrashMaterial
{
    public PhysicMaterial Material;
    public float Scale;
    public float Threshold;
}
