/*
 * Serializable struct pairing a game object with an integer index.
 */
using System;
using UnityEngine;


[Serializable]
public struct MaterialPath
{
    public GameObject gameObject;
    public int idx;
}
