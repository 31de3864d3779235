/// <summary>
/// One compass of a boat, found in the scene by the name of its model.
/// </summary>
[System.Serializable]
public class Compass
{
	public string ModelName;
}
