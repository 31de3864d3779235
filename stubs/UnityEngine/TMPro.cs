// Stand-in for TextMesh Pro (namespace TMPro): texts keep their string; the dropdown keeps its options and value
// (a change calls onValueChanged); the input field keeps its text and its end-of-edit event.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		string m_text = "";
		// Nothing is drawn: a changed text is written to the log instead (not while the host builds the scene).
		public virtual string text
		{
			get => m_text;
			set { if (value != m_text && !string.IsNullOrEmpty(value) && !UnityEngine.StandIn.Loop.loading) UnityEngine.Debug.Log("[" + name + "] " + value); m_text = value; }
		}
	}

	public class TextMeshPro : TMP_Text { }

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		[System.Serializable] public class SubmitEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public string text { get; set; } = "";
	}

	public class TMP_Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		[System.Serializable] public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		public List<OptionData> options { get; set; } = new List<OptionData>();
		int m_Value;

		public int value
		{
			get => m_Value;
			set { int v = System.Math.Max(0, System.Math.Min(value, options.Count - 1)); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
		}

		public void AddOptions(List<string> options) { foreach (var o in options) this.options.Add(new OptionData(o)); }
		public void ClearOptions() { options.Clear(); m_Value = 0; }
	}
}
