/// <summary>
/// A point on a boat's rail where a fender hangs: a mount point for the fender's line, with the
/// fender's radius.
/// </summary>
[System.Serializable]
public class FenderPoint : MountPoint
{
	public float Radius = 1f;
}
