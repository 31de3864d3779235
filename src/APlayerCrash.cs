/*
 * Adds nothing to APlayerAttacked; it only gives this player its own type.
 */
using UnityEngine;
using UnityEngine.Audio;

public class APlayerCrash : APlayerAttacked
{
    public APlayerCrash(AEFile aEFile, GameObject asChildOf, AudioMixerGroup aMixGroup, float AttackWindowSeconds) : base(aEFile, asChildOf, aMixGroup, AttackWindowSeconds) {}
}
