using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An action button of the line overlay: throws a planned line (prefab DynamicPrefabs/UILineAction)
/// or releases a rope (DynamicPrefabs/UILineAction2). The overlay drives it through Setup,
/// UpdateTransform, OnRopeMessage and the messages setUsable, setUnusable, BlinkingOn, BlinkingOff.
/// </summary>
public class UILineAction : MonoBehaviour
{
	public Button Button;
	public Image Background;
	public Transform Arrow;
	public Text IndexLabel;
	public Text DistanceLabel;
	public Color UsableColor = new Color(1f, 1f, 1f, 1f);
	public Color UnusableColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	public float BlinkFrequency = 2f;

	int _idx;
	Func<string> _indexLabel;
	Func<string> _distanceLabel;
	Rope _rope;
	bool _usable = true;
	bool _blinking;
	float _phase;

	/// <summary>
	/// Called again on every layout pass, so it only replaces what it sets. A press calls onAction
	/// with the line index.
	/// </summary>
	public void Setup(int idx, float direction, Action<float> onAction, Func<string> indexLabel, Func<string> distanceLabel, Rope rope)
	{
		_idx = idx;
		_indexLabel = indexLabel;
		_distanceLabel = distanceLabel;
		_rope = rope;
		Button.onClick.RemoveAllListeners();
		Button.onClick.AddListener(() => { onAction(_idx); });
		UpdateTransform(direction);
	}

	/// <summary>
	/// Turns the arrow to the line's direction (degrees, as the panel's z rotation) and refreshes the
	/// labels.
	/// </summary>
	public void UpdateTransform(float direction)
	{
		Arrow.localEulerAngles = new Vector3(0, 0, direction);
		_refresh();
	}

	public void OnRopeMessage(Rope.Message msg, Rope rope)
	{
		_rope = rope;
		switch (msg) {
		case Rope.Message.spawned:
		case Rope.Message.adaptBegin:
			BlinkingOn(); break;
		case Rope.Message.unspawn:
		case Rope.Message.removed:
			BlinkingOff(); setUnusable(); break;
		case Rope.Message.lengthChanged:
			break;
		default:
			BlinkingOff(); break;
		}
		_refresh();
	}

	public void setUsable() { _usable = true; Button.interactable = true; _paint(1); }
	public void setUnusable() { _usable = false; Button.interactable = false; _paint(1); }
	public void BlinkingOn() { _blinking = true; }
	public void BlinkingOff() { _blinking = false; _paint(1); }

	void Update()
	{
		if (!_blinking) return;
		_phase += Time.deltaTime * BlinkFrequency * 2 * Mathf.PI;
		_paint(0.6f + 0.4f * Mathf.Cos(_phase));
	}

	void _paint(float alpha)
	{
		Color c = _usable ? UsableColor : UnusableColor;
		Background.color = new Color(c.r, c.g, c.b, c.a * alpha);
	}

	void _refresh()
	{
		if (_indexLabel != null) IndexLabel.text = _indexLabel();
		DistanceLabel.text = _distanceLabel != null ? _distanceLabel() : _rope != null ? WorldTool.Length_WorldToReal_Labeled(_rope.Length) : string.Empty;
	}
}
