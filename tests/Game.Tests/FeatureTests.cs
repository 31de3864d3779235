/*
 * Checks the in-app feature store in a booted game. It covers the six products in Catalogue,
 * failed and successful purchases, saving features to settings.json and reading them back, how
 * subscriptions block features, and the UI locks that follow from what is owned. A purchase fails
 * unless Buy has set StandInStore.PurchasesSucceed, which it always resets in finally. Tests that
 * need the store uninitialised disable the App's FeatureManager before the first frame and enable
 * it later.
 */
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class FeatureTests
{
	/// <summary>
	/// The store must list its features in exactly this order.
	/// </summary>
	static readonly string[] Catalogue = { "subscription.1yr", "subscription.superpack.1yr", "propwalk", "weather", "thrusters", "superuser" };

	static void Buy(string product)
	{
		StandInStore.PurchasesSucceed = true;
		try { FeatureManager.instance.PurchaseProduct(product); }
		finally { StandInStore.PurchasesSucceed = false; }
	}

	static GameObject Find(string name) => WorldTool.FindGameObjectIncludingInactive(name);

	// What the game hands to UIMessage for display (the startup help may hold the screen for a while).
	static bool Shown(string key, string arg = null) =>
		Find("UIMessages").GetComponent<UIMessage>().queue.Any(m => m.key == key && (arg == null || m.args[0] == arg));

	[Fact]
	public void TheStoreComesUpWithEveryFeaturePricedAndInactive()
	{
		TestGame.Boot();
		int allReady = 0;
		FeatureManager.onNotification += (m, f) => { if (m == FeatureManager.Message.AllReady) allReady++; };
		TestGame.Run(1);

		Assert.True(TestGame.Logged("OnInitialized: PASS"));
		Assert.Equal(Catalogue, FeatureManager.instance.features.Select(f => f.name));
		Assert.All(FeatureManager.instance.features, f =>
		{
			Assert.Equal("0.99 €", f.price);
			Assert.False(f.isActive || f.isPurchased || f.isBlocked, f.name);
		});
		// One "not purchased" log line per product, six in all.
		Assert.Equal(6, TestGame.Log.Count(l => l == " - not purchased"));
		Assert.Equal(2, allReady);	// once from the store, once from AppControl's Settings.Load
		Assert.Equal(SubscriptionType.None, FeatureManager.IsSubscriptionActive());
		Assert.False(FeatureManager.IsFeatureActive("weather"));
		// An unknown product name throws instead of returning null.
		Assert.Throws<Exception>(() => FeatureManager.GetFeatureByName("teleport"));
	}

	[Fact]
	public void APurchaseFailsUnpaidAndOnlyATestThatLetsTheStoreSellActivatesTheFeature()
	{
		TestGame.Boot();
		var fm = Find("App").GetComponent<FeatureManager>();
		fm.enabled = false;	// the store is not built yet
		TestGame.Run(1);
		Purchaser.instance.BuyProductID("propwalk");
		// A purchase attempted before the store is built is reported as not initialized.
		Assert.True(Shown("iap.msg.not.initialized"));

		fm.enabled = true;
		int changed = 0;
		FeatureManager.onNotification += (m, f) => { if (m == FeatureManager.Message.FeatureChanged) changed++; };
		TestGame.Run(0.5f);
		// PurchasesSucceed is false here, so the purchase is declined: it must show
		// PaymentDeclined, leave propwalk inactive and unpurchased, and send no FeatureChanged.
		FeatureManager.instance.PurchaseProduct("propwalk");
		Assert.True(TestGame.Logged("purchaserNotification > purchase-failed"));
		Assert.True(Shown("iap.msg.begin") && Shown("iap.msg.pruchase-failed", "PaymentDeclined"));
		Assert.False(FeatureManager.GetFeatureByName("propwalk").isActive || FeatureManager.GetFeatureByName("propwalk").isPurchased);
		Assert.Equal(0, changed);

		FeatureManager.instance.PurchaseProduct("teleport");
		Assert.True(Shown("iap.msg.failed.id-not-found"));

		Buy("propwalk");
		Assert.True(TestGame.Logged("purchaserNotification > purchase-ok"));
		Assert.True(FeatureManager.IsFeatureActive("propwalk") && FeatureManager.GetFeatureByName("propwalk").isPurchased);
		// Only the successful purchase counts, so exactly one change is seen.
		Assert.Equal(1, changed);
	}

	[Fact]
	public void TheFeaturesAreSavedAndReadBackAndAnUpdateDropsWhatWasNeverPurchased()
	{
		string dir = TestGame.Boot();
		TestGame.Run(1);
		Buy("weather");
		string file = Path.Combine(dir, "settings.json");
		// Waits up to 5 seconds for the save to reach the file.
		Assert.True(TestGame.RunUntil(() => File.ReadAllText(file).Contains("\"weather\""), 5));
		var N = JSON.Parse(File.ReadAllText(file));
		// active and purchased are stored as numbers 0 and 1 and read back with AsInt.
		Assert.Equal(1, N["Features"]["weather"]["purchased"].AsInt);
		Assert.Equal(1, N["Features"]["weather"]["active"].AsInt);
		Assert.Equal(0, N["Features"]["thrusters"]["active"].AsInt);
		// != null is also false for a missing key, so this asserts that expires is present and not
		// JSON null.
		Assert.True(N["Features"]["subscription.1yr"]["expires"] != null);
		// as a voucher leaves a feature: active, not purchased
		N["Features"]["thrusters"]["active"].AsInt = 1;
		File.WriteAllText(file, N.ToString());

		TestGame.Boot(dataDir: dir);
		TestGame.Run(1);
		Assert.True(FeatureManager.IsFeatureActive("weather") && FeatureManager.GetFeatureByName("weather").isPurchased);
		Assert.True(FeatureManager.IsFeatureActive("thrusters"));
		// After the check, thrusters (active but never purchased) is dropped, while the purchased
		// weather stays.
		FeatureManager.CheckFeaturesAfterUpdate(true);
		Assert.False(FeatureManager.IsFeatureActive("thrusters"));
		Assert.True(FeatureManager.IsFeatureActive("weather"));
	}

	[Theory]
	[InlineData("subscription.1yr", SubscriptionType.Standard)]
	[InlineData("subscription.superpack.1yr", SubscriptionType.Superpack)]
	public void ASubscriptionBlocksWhatItCoversAndSuperpackUnlocksEveryFeature(string product, SubscriptionType type)
	{
		string dir = TestGame.Boot();
		TestGame.Run(1);
		Buy(product);
		Assert.True(TestGame.RunUntil(() => File.ReadAllText(Path.Combine(dir, "settings.json")).Contains(product), 5));
		// A new boot from the same directory, so the subscription comes from the saved file.
		TestGame.Boot(dataDir: dir);
		TestGame.Run(1);

		bool super = type == SubscriptionType.Superpack;
		Assert.Equal(type, FeatureManager.IsSubscriptionActive());
		// Superpack blocks every feature; Standard blocks only the subscription products.
		Assert.All(FeatureManager.instance.features, f => Assert.Equal(super || f.productType == ProductType.Subscription, f.isBlocked));
		Assert.Equal(super, FeatureManager.IsFeatureActive("propwalk"));
		Assert.Equal(super, Find("UIThruster").activeSelf);
	}

	[Fact]
	public void RestorePurchasesSaysWhyItDoesNothing()
	{
		TestGame.Boot();
		var fm = Find("App").GetComponent<FeatureManager>();
		// Disabled before the first frame so the store never initialises.
		fm.enabled = false;
		TestGame.Run(1);
		Purchaser.instance.RestorePurchases();
		Assert.True(TestGame.Logged("RestorePurchases FAIL. Not initialized."));

		fm.enabled = true;
		TestGame.Run(0.5f);
		Purchaser.instance.RestorePurchases();
		Assert.True(TestGame.Logged("RestorePurchases FAIL. Not supported on this platform. Current = LinuxPlayer"));
	}

	[Fact]
	public void WithoutThrustersTheControlIsHiddenAndShowsOnceBought()
	{
		TestGame.Boot();
		TestGame.Run(1);
		Assert.False(Find("UIThruster").activeSelf);
		Buy("thrusters");
		Assert.True(Find("UIThruster").activeSelf);
	}

	[Fact]
	public void WithoutPropwalkTheBoatPageIsLockedAtPointTwo()
	{
		TestGame.Boot();
		TestGame.Run(1);
		// Values above 0.2 set before the page opens must be forced back to 0.2 on the locked
		// page, the keel slider included.
		BProp.Use("BoatPropWalkIntensity").asFloat = 0.5f;
		BProp.Use("BoatKeelLength").asFloat = 0.9f;
		UIPanel_Settings.Activate(Find("SettingsBoat"));
		TestGame.Run(0.5f);

		Assert.True(Find("SettingsBoat").activeInHierarchy);
		Assert.True(Find("Locked").activeSelf);
		Assert.False(Find("UIPropWalkSlider").GetComponent<Slider>().interactable);
		Assert.False(Find("UIKeelLengthSlider").GetComponent<Slider>().interactable);
		Assert.Equal(0.2f, BProp.Use("BoatPropWalkIntensity").asFloat, 4);
		Assert.Equal(0.2f, BProp.Use("BoatKeelLength").asFloat, 4);
		Assert.Equal(0.2f, Find("UIKeelLengthSlider").GetComponent<Slider>().value, 4);
	}

	[Fact]
	public void WithoutASubscriptionDemolitionIsForcedOn()
	{
		TestGame.Boot();
		TestGame.Run(1);
		// Turned off before the page opens; without a subscription the page must turn it back on
		// and disable the toggle.
		AppControl.Instance().StopOnDemolition = false;
		UIPanel_Settings.Activate(Find("SettingsCommon"));
		TestGame.Run(0.5f);

		Assert.True(Find("SettingsCommon").activeInHierarchy);
		Assert.False(Find("UIUseDemolition").GetComponent<Toggle>().interactable);
		Assert.True(AppControl.Instance().StopOnDemolition);
	}

	[Fact]
	public void TheResultPanelSpeaksToAnUnsubscribedPlayer()
	{
		TestGame.Boot();
		TestGame.Run(1);
		var result = AppControl.Instance().PanelResult;	// as AppControl's EndGame shows it
		result.Show();
		Assert.True(TestGame.RunUntil(() => result.gameObject.activeInHierarchy, 1));
		Assert.EndsWith("A subscription unlocks more settings.", result.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

		Find("UIButtonResultOk").GetComponent<Button>().onClick.Invoke();
		Assert.True(TestGame.RunUntil(() => Find("SettingsAbout").activeInHierarchy, 3));	// the store's page
		Assert.False(Find("ResultSubscribed").activeSelf);
	}
}
