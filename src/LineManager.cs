using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the planned lines (one LineIntention per selected arrow of the line panel), keeps their
/// targets up to date and throws them as player ropes.
/// </summary>
public class LineManager : MonoBehaviour
{
	public static LineManager instance { get; private set; }

	public enum LineMessage { added, removed, inRange, outOfRange }
	public delegate void LineNotification(LineMessage msg, LineManager lineManager, LineIntention playerLine);
	public static event LineNotification onNotification;

	public bool InWorldLineSpawn;
	public float MaxDistanceBetweenMountPoints = 20f;
	public float RangeCheckInterval = 0.25f;

	List<LineIntention> intentions = new List<LineIntention>();
	float _nextCheck;

	void Awake()
	{
		instance = this;
		Rope.onNotification += ropeNotification;
	}

	void OnDestroy()
	{
		Rope.onNotification -= ropeNotification;
	}

	// Logs what becomes of the ropes (not every length step).
	void ropeNotification(Rope.Message msg, Rope rope)
	{
		if (msg != Rope.Message.lengthChanged)
			Debug.Log("rope " + rope.owner + " " + rope.GetIndex() + " " + rope.gobA.name + "-" + rope.gobB.name + ": " + msg);
	}

	void Update()
	{
		// The boat moves, so every intention looks for its best target again now and then.
		_nextCheck -= Time.deltaTime;
		if (_nextCheck > 0 || intentions.Count == 0) return;
		_nextCheck = RangeCheckInterval;
		foreach (LineIntention li in intentions.ToArray()) {
			_check(li);
		}
	}

	void _check(LineIntention li)
	{
		BoatFloat boat = Player.GetBoatFloat();
		if (boat != null && GameScene.instance.mountPoints != null) {
			li.calculatePossibleMountPoint(boat.transform, this);
		}
	}

	public void fireNotification(LineMessage msg, LineIntention playerLine)
	{
		if (onNotification != null) onNotification(msg, this, playerLine);
	}

	public void RemoveAllLineIntentions()
	{
		List<LineIntention> old = intentions;
		intentions = new List<LineIntention>();
		foreach (LineIntention li in old) {
			fireNotification(LineMessage.removed, li);
		}
	}

	public void AddFromUILine(UILine uiLine)
	{
		LineIntention li = new LineIntention();
		li.guid = Numbers.MakeGUID("-");
		li.idx = uiLine.selectIdx;
		li.direction = uiLine.direction;
		li.mountPointInfo = uiLine.mountPointInfo;
		li.uiLine = uiLine;
		intentions.Add(li);
		fireNotification(LineMessage.added, li);
		_check(li);
	}

	/// <summary>
	/// Throws the line as a player rope from the boat's mount point to the chosen target. The rope
	/// carries the intention's guid. A line without a target in reach makes no rope.
	/// </summary>
	public void SpawnLine(LineIntention playerLine)
	{
		if (!playerLine.isUsable() || !playerLine.isDesiredMountPointInRange) return;
		Rope.Create(playerLine.mountPointInfo.gameObject, playerLine.desiredMountPoint.GameObject, Rope.Owner.Player, playerLine.guid);
	}
}
