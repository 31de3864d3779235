/*
 * Gives static access to the player's boat through the instance set in Start. Fenders and mount
 * points come from its BoatFloat, health is created lazily around Healthbar, and mounted lines are
 * filtered from all spawned ropes. Before Start, the list getters return empty lists and
 * GetBoatFloat returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Player : MonoBehaviour
{
	public static Player instance { get; private set; }

	private Health _health = null;

	public UIHealthbar Healthbar;
	public int MaxNumberOfLines = 3;

	public Health health
	{
		get
		{
			// Health is created on first access, so Healthbar must be assigned before anything
			// reads it.
			if (_health == null)
			{
				_health = new Health(Healthbar);
			}
			return _health;
		}
	}


	void Start()
	{
		instance = this;
	}

	public static List<FenderInfo> GetFenders()
	{
		if (instance != null)
		{
			return instance.GetComponent<BoatFloat>().GetFenders();
		}
		return new List<FenderInfo>();
	}

	public static List<MountPointInfo> GetMountPoints()
	{
		if (instance != null)
		{
			return instance.GetComponent<BoatFloat>().GetMountPoints();
		}
		return new List<MountPointInfo>();
	}

	public static BoatFloat GetBoatFloat()
	{
		return instance != null ? instance.GetComponent<BoatFloat>() : null;
	}
	
	public static Health Health()
	{
		return instance.health;
	}

	public static List<Rope> GetMountedLines()
	{
		// A new list is built on each call, keeping only ropes owned by the player.
		List<Rope> results = new List<Rope>();
		foreach (Rope r in Rope.spawnedRopes)
		{
			// Ropes still connecting are left out.
			if (r.owner == Rope.Owner.Player && !r.isConnecting)
			{
				results.Add(r);
			}
		}
		return results;
	}
}
