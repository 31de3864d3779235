using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class FenderTests
{
	static BoatFloat Boat => GameObject.Find("Player").GetComponent<BoatFloat>();

	static Toggle FenderToggle() => GameObject.Find("StandardPanels").transform.Find("Panel_Settings/SettingsBoat/UIFenders").GetComponent<Toggle>();

	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", was " + actual);

	[Fact]
	public void TheBoatHangsItsFendersOnSpawnAndTheSettingsToggleRemovesAndRehangsThem()
	{
		TestGame.Boot();
		var messages = new List<BoatMessage>();
		BoatFloat.onNotification += (msg, boat) => messages.Add(msg);
		Assert.True(TestGame.RunUntil(() => messages.Contains(BoatMessage.Spawned), 2));

		List<FenderInfo> fenders = Boat.GetFenders();
		Assert.Equal(new[] { "F0", "F1", "F2", "F3" }, fenders.Select(f => f.fenderPoint.Id));
		foreach (FenderInfo f in fenders)
		{
			Assert.Same(Boat.transform, f.gameObject.transform.parent);
			Assert.NotNull(f.gameObject.GetComponent<Fender>());
			Assert.NotNull(f.fenderObject.GetComponent<FenderCollision>());
			Near(f.fenderPoint.Position, f.localPosition);
		}
		Assert.True(TestGame.Logged("Spawned: fender F2 at local (1.5, 0.8, -2.0)"));

		Toggle toggle = FenderToggle();
		UIPanel_Settings.Activate(toggle.transform.parent.gameObject);
		Assert.True(TestGame.RunUntil(() => !toggle.gameObject.activeSelf, 2));
		toggle.isOn = false;
		TestGame.Run(0.1f);
		Assert.False(Fender.IsActive);
		Assert.Empty(Boat.GetFenders());
		Assert.Contains(BoatMessage.DestroyFenders, messages);
		Assert.All(fenders, f => Assert.True(f.gameObject == null));
		Assert.Empty(Object.FindObjectsOfType<Fender>());

		toggle.isOn = true;
		TestGame.Run(0.1f);
		Assert.Equal(4, Boat.GetFenders().Count);
		Assert.Equal(4, Object.FindObjectsOfType<Fender>().Length);
	}

	[Fact]
	public void ADropPointSnapsToTheNearestSideOfTheClosedLineThroughTheFenderPoints()
	{
		TestGame.Boot();
		TestGame.Run(0.1f);
		// F0..F3 run port bow, port stern, starboard stern, starboard bow; the bow side closes the line (F3 to F0).
		Near(new Vector3(-1.1f, 0.8f, 2), Boat.GetInterpolatedFenderPosition(new Vector3(-1.1f, 0, 1.7f)));
		Near(new Vector3(1.5f, 0.8f, 0.5f), Boat.GetInterpolatedFenderPosition(new Vector3(1, 0, 0.5f)));
		Near(new Vector3(-1.5f, 0.8f, -2), Boat.GetInterpolatedFenderPosition(new Vector3(-3, 0, -5)));
	}

	static Vector2 Centre(Transform marker)
	{
		var corners = new Vector3[4];
		((RectTransform)marker).GetWorldCorners(corners);
		return (corners[0] + corners[2]) / 2;
	}

	[Fact]
	public void AFenderDraggedOnTheTopViewSnapsToTheHullAndHangsThere()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(() => GameObject.Find("UIButtonFender") != null && Boat.GetFenders().Count == 4, 2));
		var heard = new List<Fender.Message>();
		Fender.onNotification += heard.Add;
		GameObject.Find("UIButtonFender").GetComponent<Button>().onClick.Invoke();
		TestGame.Run(0.1f);
		GameObject panel = GameObject.Find("Panel_Fender");
		Assert.NotNull(panel);
		// The first marker is F0's, at the port bow (-1.5, 0.8, 2).
		Transform marker = panel.transform.Cast<Transform>().First(t => t.name.StartsWith("UIFenderDrag"));
		Vector2 at = Centre(marker);

		// Dragged aft and inboard: released off the hull, it snaps back to the port side.
		InputFeed.SetTouch(1, at, TouchPhase.Began);
		Loop.Step();
		InputFeed.SetTouch(1, at + new Vector2(24, -48), TouchPhase.Moved);
		Loop.Step();
		InputFeed.SetTouch(1, at + new Vector2(24, -48), TouchPhase.Ended);
		Assert.True(TestGame.RunUntil(() => heard.Contains(Fender.Message.FinishMoving), 8));

		Assert.Equal(new[] { Fender.Message.BeginMoving, Fender.Message.FinishMoving }, heard);
		FenderInfo f0 = Boat.GetFenders()[0];
		var moved = new Vector3(-1.5f, 0.8f, 2 - 48 * 600f / 720 / 100);
		Near(moved, f0.localPosition);
		Near(moved, f0.gameObject.transform.localPosition);
		// Hung again from the boat at its new place: the body hangs below it, outside the hull.
		Vector3 body = Boat.transform.InverseTransformPoint(f0.fenderObject.transform.position);
		Near(new Vector3(-1.8f, 0.4f, moved.z), body, 0.1f);
		Assert.True(f0.fenderObject.GetComponent<Rigidbody>().useGravity);
		Assert.True(TestGame.Logged("FinishMoving: fender F0 at local (-1.5, 0.8, 1.6)"));
		Near(new Vector3(-1.5f, 0.8f, -2), Boat.GetFenders()[1].localPosition);

		// F1, never moved: picked up and put down with no move between, it stays where it hangs.
		GameObject f1 = Boat.GetFenders()[1].gameObject;
		Vector3 hung = f1.transform.localPosition;
		Boat.MoveFenderTo(Fender.MoveState.begin, f1, Vector3.zero, false);
		Boat.MoveFenderTo(Fender.MoveState.finish, f1, Vector3.zero, false);
		Near(hung, f1.transform.localPosition);

		// The fenders taken in while the panel is open: a touch on it finds no markers to move.
		panel.GetComponent<UIPanel>().Show();
		TestGame.Run(0.1f);
		Fender.IsActive = false;
		TestGame.Run(0.1f);
		InputFeed.SetTouch(1, at, TouchPhase.Began);
		Loop.Step();
		Assert.False(TestGame.Logged("NullReferenceException"));
	}

	[Fact]
	public void AFenderPressedBetweenHullAndDockShrinksSqueaksAndRecovers()
	{
		TestGame.Boot();
		// Fenders go out once the boat is free to move in its berth (the scene holds it for a while).
		Fender.IsActive = false;
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("scene.loaded") && !Boat.rbody.isKinematic, 10));
		Boat.transform.position = new Vector3(6.2f, 0.5f, 0);
		Fender.IsActive = true;
		TestGame.Run(0.5f);
		Transform body = Boat.GetFenders()[2].fenderObject.transform;
		Assert.Equal(0.3f, body.localScale.x, 3);

		// The dock's side is at x = 8.5; the starboard fenders hang out to 8.4.
		Boat.rbody.velocity = new Vector3(1, 0, 0);
		float smallest = 1;
		for (int i = 0; i < 25; i++)
		{
			Loop.Step();
			smallest = Mathf.Min(smallest, body.localScale.x);
		}
		Assert.True(smallest < 0.29f, "smallest " + smallest);
		Assert.Equal(0.3f, body.localScale.y, 3);
		AudioManager.Instance.AGroupFender.audioMixer.GetFloat("FenderFilter", out float filter);
		Assert.InRange(filter, 1500, 3500);
		Assert.True(Boat.transform.position.x + 1.5f < 8.4f, "the hull stays off the dock");

		Boat.rbody.velocity = new Vector3(-1, 0, 0);
		TestGame.Run(0.5f);
		Assert.Equal(0.3f, body.localScale.x, 3);
	}
}
