// Stand-in for the device's touch screen, keys and motion sensor: the start reads the player's input from a script,
// one action a line ("SECONDS VERB ARGS...", '#' begins a comment), and applies each once the run's clock (which goes
// on while the game is paused) reaches SECONDS; actions that are due together are applied one a frame, in file order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public class InputScript
{
	readonly Queue<(float at, string[] words)> actions = new Queue<(float, string[])>();

	/// Reads the script from FILE, or from standard input for "-".
	public static InputScript Read(string file)
	{
		var script = new InputScript();
		string text = file == "-" ? Console.In.ReadToEnd() : File.ReadAllText(file);
		foreach (string raw in text.Split('\n'))
		{
			int hash = raw.IndexOf('#');
			string[] words = (hash < 0 ? raw : raw.Substring(0, hash)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words.Length < 2 || !float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float at))
				Debug.Log("input: cannot read the line '" + raw.Trim() + "', skipped");
			else
				script.actions.Enqueue((at, words.Skip(1).ToArray()));
		}
		return script;
	}

	/// Applies the next action, if it is due; called once before each frame.
	public void ApplyDue()
	{
		if (actions.Count == 0 || actions.Peek().at > Time.realtimeSinceStartup + 1e-4f) return;
		string[] w = actions.Dequeue().words;
		try
		{
			Debug.Log("input: " + string.Join(" ", w));
			Apply(w[0], w.Skip(1).ToArray());
		}
		catch (Exception x) when (x is FormatException || x is IndexOutOfRangeException || x is ArgumentException)
		{
			Debug.Log("input: cannot read that line, skipped: " + x.Message);
		}
	}

	static void Apply(string verb, string[] a)
	{
		switch (verb)
		{
		case "tap":
			Selectable control = Control<Selectable>(Join(a, 0, a.Length));
			if (control is Toggle toggle) toggle.isOn = !toggle.isOn;
			else (control as Button)?.onClick.Invoke();
			break;
		case "slide":
			Slider slider = Control<Slider>(Join(a, 0, a.Length - 1));
			if (slider != null) slider.value = Number(a[a.Length - 1]);
			break;
		case "type":
			TMP_InputField field = Control<TMP_InputField>(a[0]);
			if (field == null) break;
			field.text = Join(a, 1, a.Length);
			field.onEndEdit.Invoke(field.text);
			break;
		case "choose":
			TMP_Dropdown dropdown = Control<TMP_Dropdown>(Join(a, 0, a.Length - 1));
			if (dropdown != null) dropdown.value = int.Parse(a[a.Length - 1], CultureInfo.InvariantCulture);
			break;
		case "touch":
			Touch(a);
			break;
		case "tilt":
			InputFeed.GyroAttitude = Quaternion.Euler(Number(a[0]), Number(a[1]), Number(a[2]));
			break;
		case "key":
			InputFeed.KeysDown.Add(Enum.Parse<KeyCode>(a[0]));
			break;
		default:
			Debug.Log("input: unknown verb " + verb + ", skipped");
			break;
		}
	}

	// touch FINGER NAME|X,Y PHASE [DX DY]
	static void Touch(string[] a)
	{
		int p = Array.FindIndex(a, 2, w => Enum.GetNames(typeof(TouchPhase)).Contains(w, StringComparer.OrdinalIgnoreCase));
		var phase = Enum.Parse<TouchPhase>(a[p], true);
		string where = Join(a, 1, p);
		Vector2 at;
		string[] xy = where.Split(',');
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
			at = new Vector2(x, Number(xy[1]));
		else
		{
			GameObject target = Named(where);
			if (target == null) return;
			// A UI object sits in screen pixels; a world object is seen through the main camera.
			at = target.transform is RectTransform ? (Vector2)target.transform.position : (Vector2)Camera.main.WorldToScreenPoint(target.transform.position);
		}
		if (a.Length > p + 2) at += new Vector2(Number(a[p + 1]), Number(a[p + 2]));
		InputFeed.SetTouch(int.Parse(a[0], CultureInfo.InvariantCulture), at, phase);
	}

	/// The object named NAME in the scene (an active one first), or null, said in the log, when there is none or it is inactive.
	static GameObject Named(string name)
	{
		GameObject[] all = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
			.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => t.name == name).Select(t => t.gameObject).ToArray();
		GameObject found = all.FirstOrDefault(g => g.activeInHierarchy);
		if (found == null) Debug.Log("input: " + name + (all.Length == 0 ? " is not in the scene" : " is inactive") + ", skipped");
		return found;
	}

	/// The usable control of type T named NAME, or null, said in the log.
	static T Control<T>(string name) where T : Selectable
	{
		GameObject g = Named(name);
		T control = g?.GetComponent<T>();
		if (g != null && control == null) Debug.Log("input: " + name + " is no " + typeof(T).Name + ", skipped");
		else if (control != null && !control.interactable) Debug.Log("input: " + name + " is not interactable, skipped");
		else return control;
		return null;
	}

	static string Join(string[] a, int from, int to) => string.Join(" ", a.Skip(from).Take(to - from));

	static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
}
