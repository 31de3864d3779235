/// <summary>
/// One steering wheel of a boat, found in the scene by the name of its model.
/// </summary>
[System.Serializable]
public class Helm
{
	public string WheelModelName;
}
