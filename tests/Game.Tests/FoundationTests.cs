/*
 * Checks the basics the rest of the game builds on: preferences saved and reloaded, a registered
 * settings section written to settings.json and decoded back, BProp values reaching receivers in
 * either connection order, and a signal's block time. Each test except the BProp one boots a fresh
 * game through TestGame and steps its loop where the code under test works over time.
 */
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class FoundationTests
{
	[Fact]
	public void PreferencesAreReadBackAfterAFreshLoad()
	{
		TestGame.Boot();
		Preferences.SetBool("flag", true);
		Preferences.SetInt("count", 7);
		Preferences.SetString("name", "Marina");
		Preferences.Save();
		// Changed after Save, so Load has to replace this unsaved 99 with the stored 7.
		Preferences.SetInt("count", 99);

		Preferences.Load();

		Assert.True(Preferences.GetBool("flag", false));
		Assert.Equal(7, Preferences.GetInt("count", 0));
		Assert.Equal("Marina", Preferences.GetString("name", null));
		Assert.Equal(2.5f, Preferences.GetFloat("missing", 2.5f));
		Assert.False(Preferences.Exists("missing"));
	}

	/// <summary>
	/// Minimal handler that round-trips one int under the key Value.
	/// </summary>
	class Section : SettingHandler
	{
		public int Value;
		public override void Encode(JSONClass N) { N["Value"].AsInt = Value; }
		public override void Decode(JSONClass N) { Value = N["Value"].AsInt; }
	}

	[Fact]
	public void ASettingsSectionIsSavedAndDecodedAgain()
	{
		string dir = TestGame.Boot();
		TestGame.Run(2);
		var section = new Section();
		Settings.Register("TestSection", section);
		Settings.Load();
		section.Value = 42;
		Settings.Save();
		// Save completes over loop steps, so the loop runs until the file exists and holds the
		// section's name.
		Assert.True(TestGame.RunUntil(() => File.Exists(Path.Combine(dir, "settings.json")) && File.ReadAllText(Path.Combine(dir, "settings.json")).Contains("TestSection")));

		section.Value = 0;
		Settings.Load();

		Assert.Equal(42, section.Value);
	}

	[Fact]
	public void ABPropValueReachesReceiversConnectedBeforeAndAfterIt()
	{
		float early = -1, late = -1;
		BProp.Use("TestProp", p => early = p.asFloat);
		BProp.Use("TestProp").asFloat = 0.75f;
		BProp.Use("TestProp", p => late = p.asFloat);

		Assert.Equal(0.75f, early);
		Assert.Equal(0.75f, late);
		BProp.Use("TestProp").asFloat = 0.25f;
		Assert.Equal(0.25f, early);
		Assert.Equal(0.25f, late);
	}

	[Fact]
	public void ASignalReachesItsListenerOnceAndIsBlockedForItsBlockTime()
	{
		TestGame.Boot();
		int heard = 0;
		Signal.Notification listener = (msg, payload) => { if (msg == "test-signal") heard++; };
		Signal.onNotification += listener;
		try
		{
			Assert.True(Signal.Fire("test-signal", 2f));
			// Within the 2 second block the second Fire returns false and the listener is not
			// called; after 2.1 seconds Fire is accepted again.
			Assert.False(Signal.Fire("test-signal", 2f));
			Assert.Equal(1, heard);
			TestGame.Run(2.1f);
			Assert.True(Signal.Fire("test-signal", 2f));
			Assert.Equal(2, heard);
		}
		finally
		{
			Signal.onNotification -= listener;
		}
	}
}
