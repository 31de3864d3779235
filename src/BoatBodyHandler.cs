/*
 * A boat-specific BodyForceHandler that adds nothing to its base.
 */
using UnityEngine;

public class BoatBodyHandler : BodyForceHandler
{
    public BoatBodyHandler()
    {
    }
}
