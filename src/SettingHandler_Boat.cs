using UnityEngine;
using SimpleJSON;

/// <summary>
/// Saves prop-walk as a fraction of the configured force, and keel length as a raw value.
/// </summary>
public class SettingHandler_Boat : SettingHandler
{
    private BoatFloat b;

	public SettingHandler_Boat(BoatFloat bf){
		b = bf;
	}
	
	public override void Encode(JSONClass N)
    {
        // Example: force 2 with config 5 saves 0.4.
        N["PropWalkIntensity"].AsFloat = b.PropWalkForce / b.GetBoatConfig().PropWalkForce;

        N["KeelLength"].AsFloat = b.keelLength.asFloat;
    }

    public override void Decode(JSONClass N)
    {
        // Missing keys fall back to keel length 0.3 and prop walk at 40% of the configured force.
        if(N["KeelLength"]==null) b.keelLength.asFloat = 0.3f;
        if(N["PropWalkIntensity"]==null) b.PropWalkForce = 0.4f * b.GetBoatConfig().PropWalkForce;

        if(N["PropWalkIntensity"]!=null) b.PropWalkForce = N["PropWalkIntensity"].AsFloat * b.GetBoatConfig().PropWalkForce;

        if(N["KeelLength"]!=null) b.keelLength.asFloat = N["KeelLength"].AsFloat;
    }

}
