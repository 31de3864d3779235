/*
 * Tracks a health value that starts at MaxValue and falls with each hit, while recording every hit
 * in a dictionary keyed by a coarse position bucket. Each hit lowers the value, clamps it at zero,
 * triggers MaximumDemolition when it would go negative, and refreshes the health bar as a 0..1
 * fraction. GetSummary turns the recorded damage into localized texts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Health
{
	private Dictionary<String, Damage> Damages;
	private float value;
	private UIHealthbar myUIHealthBar;

	public float MaxValue = 100f;

	public Health(UIHealthbar aUIHealthBar)
	{
		myUIHealthBar = aUIHealthBar;
		Reset();
	}

	public void Reset()
	{
		Damages = new Dictionary<string, Damage>();
		value = MaxValue;
		_updateHealthBar();
	}


	/// <summary>
	/// When consolidated, only one text per damage type is returned; otherwise there is one per
	/// position bucket. The order follows the dictionary's enumeration.
	/// </summary>
	public string[] GetSummary( bool consolidated = false )
	{
		var texts = new Dictionary<string,string>();
		foreach (KeyValuePair<String, Damage> entry in Damages) {
			if (consolidated && texts.ContainsKey(entry.Value.TextCode))
				continue;
			texts.Add(consolidated ? entry.Value.TextCode : entry.Key, entry.Value.GetAsString());
		}
		string[] rv = new string[texts.Count];
		int index = 0;
		foreach (var entry in texts)
			rv[index++] = entry.Value;

		return(rv);
	}

	public float GetValue()
	{
		return value;
	}

	public void TrackDamagePropeller( int idx, Vector3 position)
	{
		if (Player.GetBoatFloat().engineDamaged(idx)) {
			UIMessage.DisplayCentered("msg.propeller.broken", 3f);
		}
		// A propeller hit always costs 100, which is the full default MaxValue. Impact severity is
		// multiplied by 100, while scratch severity is used as given.
		_TrackDamage(100f, position, "health.propeller");
	}
	public void TrackDamageImpact(float severity, Vector3 position)
	{
		_TrackDamage(severity * 100f, position, "health.impact");
	}
	public void TrackDamageScratch(float severity, Vector3 position)
	{
		_TrackDamage(severity, position, "health.scratch");
	}

	private void _TrackDamage(float severity, Vector3 position, string textcode)
	{
		Damage d = new Damage();
		d.TextCode = textcode;
		d.Severity = severity;
		d.Position = position;

		// Key example: Position (x 0.3, y 1.1, z 0.25) truncates 1.1*5, 0.3*5 and 0.25*10 to
		// "5:1:2". Later hits in the same bucket add to that entry's severity instead of adding a
		// new one.
		string k = d.Key;
		if (Damages.ContainsKey(k))
			Damages[k].Severity = Damages[k].Severity + severity;
		else
			Damages.Add(k, d);

		value -= severity;
		// At zero, any further positive hit goes negative again, so MaximumDemolition is called
		// again on every such hit.
		if (value < 0f) {
			value = 0f;
			AppControl.MaximumDemolition();
		}

		_updateHealthBar();
	}

	private void _updateHealthBar()
	{
		myUIHealthBar.SetHealthValue(value / MaxValue);		
	}
}


public class Damage
{
	public string TextCode;
	public Vector3 Position;
	public float Severity;

	public string Key {
		get {
			return(((int)(Position.y * 5)).ToString() + ":" + ((int)(Position.x * 5)).ToString() + ":" + ((int)(Position.z * 10)).ToString());
		}
	}

	public string GetAsString()
	{
		return(Localization.StringForKey(TextCode));
	}
}
