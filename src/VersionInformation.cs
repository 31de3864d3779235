using UnityEngine;
using TMPro;

public class VersionInformation : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Requires a TextMeshProUGUI on the same object.
		GetComponent<TextMeshProUGUI> ().text = "Version " + Application.version;
	}
	
}
