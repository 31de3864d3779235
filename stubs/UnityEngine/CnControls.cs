// Stand-in for the CN Controls joystick asset (namespace CnControls): src only has `using CnControls;` and calls
// nothing, so the namespace holds just its input manager class, empty.
namespace CnControls
{
	public static class CnInputManager { }
}
