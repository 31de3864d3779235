/*
 * Saves and restores boat tuning in a JSON object: the prop walk as a fraction of the config's
 * force, and the keel length as is.
 */
using UnityEngine;
using SimpleJSON;

public class SettingHandler_Boat : SettingHandler
{
    private BoatFloat boat;

	public SettingHandler_Boat(BoatFloat bf){
		boat = bf;
	}
	
	public override void Encode(JSONClass N)
    {
        N["PropWalkIntensity"].AsFloat = boat.PropWalkForce / boat.GetBoatConfig().PropWalkForce;

        N["KeelLength"].AsFloat = boat.keelLength.asFloat;
    }

    public override void Decode(JSONClass N)
    {
        if(N["KeelLength"]==null) boat.keelLength.asFloat = 0.3f;
        // Missing keys fall back to a keel length of 0.3 and 40% of the configured prop walk
        // force.
        if(N["PropWalkIntensity"]==null) boat.PropWalkForce = 0.4f * boat.GetBoatConfig().PropWalkForce;

        // For example, a stored 0.5 with a configured force of 100 restores 50.
        if(N["PropWalkIntensity"]!=null) boat.PropWalkForce = N["PropWalkIntensity"].AsFloat * boat.GetBoatConfig().PropWalkForce;

        if(N["KeelLength"]!=null) boat.keelLength.asFloat = N["KeelLength"].AsFloat;
    }

}
