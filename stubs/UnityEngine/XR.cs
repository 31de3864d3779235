// Stand-in for UnityEngine.XR (VR module): no headset; XR stays disabled unless something sets it.
namespace UnityEngine.XR
{
	public static class XRSettings
	{
		static XRSettings() => StandIn.Loop.Resetting += () => enabled = false;
		public static bool enabled { get; set; }
	}
}
