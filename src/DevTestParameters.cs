/*
 * Setter methods for development UI controls that push fog limits, ocean specularity and
 * reflectivity, and test messages into shared objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevTestParameters : MonoBehaviour {
    public float FogMin = 0;
    public float FogMax = 100;

    public void SetFogMin(float v)
    {
        this.FogMin = v;
    }
    public void SetFogMax(float v)
    {
        this.FogMax = v;
    }
    public void SetSpecularity(float v) {
        Ocean.Singleton.specularity = v;
        // Only specularity calls matSetVars; reflectivity is assigned without it.
        Ocean.Singleton.matSetVars();
    }
    public void SetReflection(float v) {
        Ocean.Singleton.reflectivity = v;
    }      
    public void TestMessage(string s){
        UIMessage.DisplayCentered( s, 2);
    }
    public void TestMessageModal( string s)
    {
        UIMessage.DisplayCentered(s);
    }

    void Start() {
        // The child RawImage is pointed at the ocean reflection texture one second after Start,
        // not in Start itself.
        Invoke("_latestart", 1);
    }
    void _latestart() {
        RawImage img = GetComponentInChildren<RawImage>();
        img.texture = Ocean.Singleton.GetReflectionTexture();
    }
}
