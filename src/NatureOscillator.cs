using UnityEngine;

/// <summary>
/// A value that swings like a sine between AmpLow and AmpHi. Each tick moves the phase on by the
/// current speed; with ChangeProbability per tick a new speed between SpeedLow and SpeedHi is
/// drawn, so the swings wander like the wind.
/// </summary>
public class NatureOscillator
{
	public float AmpLow;
	public float AmpHi;
	public float SpeedLow;
	public float SpeedHi;
	public float ChangeProbability;

	float _phase;
	float _speed;

	public float GetTickValue()
	{
		if (Random.value < ChangeProbability)
			_speed = Random.Range(SpeedLow, SpeedHi);
		_phase += _speed;
		return AmpLow + (AmpHi - AmpLow) * (0.5f + 0.5f * Mathf.Sin(_phase));
	}

	public float GetCenterAmplitude()
	{
		return (AmpLow + AmpHi) * 0.5f;
	}

	public float GetRange()
	{
		return AmpHi - AmpLow;
	}

	/// <summary>
	/// range is the full width, so the value stays within center ± range/2.
	/// </summary>
	public void SetCenteredAmplitude(float center, float range)
	{
		AmpLow = center - range * 0.5f;
		AmpHi = center + range * 0.5f;
	}
}
