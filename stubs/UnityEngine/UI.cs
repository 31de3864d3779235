// Stand-in for Unity UI (uGUI: UnityEngine.UI, UnityEngine.EventSystems) and UnityEngine.Events: nothing is drawn or
// clicked; components keep colour, text and texture, and UnityEvents call their listeners when invoked (by the
// game, a value change, or a test).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners added at run time are not copied by Object.Instantiate (as in Unity): a copied event finds that the
	// list is not its own and starts a new one.
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] object owner;
		[NonSerialized] List<Delegate> list;
		internal List<Delegate> calls { get { if (owner != this) { owner = this; list = new List<Delegate>(); } return list; } }
		public void RemoveAllListeners() => calls.Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : MonoBehaviour
	{
		Color m_Color = Color.white;
		public virtual Color color { get => m_Color; set => m_Color = value; }
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic { }

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value; }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1) };
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public virtual void Select() { }
		public virtual void OnSelect(BaseEventData eventData) { }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		bool m_IsOn;
		public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		float m_Value;
		public float minValue, maxValue = 1;
		public float value
		{
			get => m_Value;
			set { float v = value < minValue ? minValue : value > maxValue ? maxValue : value; if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
		}
	}
}
