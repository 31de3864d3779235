/*
 * Keeps the app's catalog of purchasable features and their active, purchased and blocked state.
 * Awake builds the catalog, registers a settings handler that stores these flags, and loads saved
 * settings. Start sets the static instance and passes the catalog to Purchaser to build the store.
 * When Purchaser reports "ready", store prices, receipts and subscription expiry are copied into
 * the features. The state is then saved, subscription blocking and post-update checks run, and
 * AllReady is broadcast. Vouchers checked over the network can also switch features on, and every
 * change is announced through onNotification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class FeatureManager : MonoBehaviour {
	/// <summary>
	/// Subscribers get a Message plus the affected Feature; AllReady, VoucherAccepted and
	/// VoucherInvalid pass null as the feature.
	/// </summary>
	public delegate void FeatureNotification(Message msg, Feature feature);
	public static event FeatureNotification onNotification;

	public enum Message {
		AllReady,
		FeatureChanged,
		VoucherAccepted,
		VoucherInvalid
	};

	/// <summary>
	/// Assigned in Start, not Awake, so the static helpers that go through instance
	/// (GetFeatureByName, IsSubscriptionActive, CheckFeaturesAfterUpdate) need Start to have run.
	/// </summary>
	public static FeatureManager instance {
		get;
		private set;
	}
		
	/// <summary>
	/// A feature's name is the key FindFeatureByName matches on, and the purchaser's ready handler
	/// looks features up by store product ID. So a product is only synced if its ID equals a
	/// feature name.
	/// </summary>
	private void createAvailableFeatures() {
		var subscription_1 = new Feature  {
			productType = UnityEngine.Purchasing.ProductType.Subscription,
			name = "subscription.1yr",
			subscriptionType = SubscriptionType.Standard,
			idList = new UnityEngine.Purchasing.IDs {
				{ "ios.subscription.1yr", "AppleAppStore" },
				{ "google.abo.1yr", "GooglePlay" }
			}
		};
		// SetFeature copies onto an existing entry with the same name instead of adding a second
		// one.
		SetFeature(subscription_1);

		var subscription_2 = new Feature {
			productType = UnityEngine.Purchasing.ProductType.Subscription,
			name = "subscription.superpack.1yr",
			subscriptionType = SubscriptionType.Superpack,
			idList = new UnityEngine.Purchasing.IDs {
				{ "ios.subscription.superpack.1yr", "AppleAppStore" },
				{ "google.abo.superpack.1yr", "GooglePlay" }
			}
		};
		SetFeature(subscription_2);

		var p1 = new Feature  {
			productType = UnityEngine.Purchasing.ProductType.NonConsumable,
			name = "propwalk",
			idList = new UnityEngine.Purchasing.IDs {
				{ "ios.propwalk", "AppleAppStore" },
				{ "google.propwalk", "GooglePlay" }
			}
		};
		SetFeature(p1);

		var p2 = new Feature  {
			productType = UnityEngine.Purchasing.ProductType.NonConsumable,
			name = "weather",
			idList = new UnityEngine.Purchasing.IDs {
				{ "ios.weather", "AppleAppStore" },
				{ "google.weather", "GooglePlay" }
			}
		};
		SetFeature(p2);

		var p3 = new Feature  {
			productType = UnityEngine.Purchasing.ProductType.NonConsumable,
			name = "thrusters",
			idList = new UnityEngine.Purchasing.IDs {
				{ "thrusters", "AppleAppStore" },
				{ "google.thrusters", "GooglePlay" }
			}
		};
		SetFeature(p3);

		var p4 = new Feature  {
			productType = UnityEngine.Purchasing.ProductType.NonConsumable,
			name = "superuser",
			idList = null
		};
		SetFeature(p4);
	}
		
	private void SaveState() {
		Settings.Save();
	}

	/// <summary>
	/// Throws instead of returning null, so an unknown name surfaces as an exception at the caller.
	/// </summary>
	public static Feature GetFeatureByName( string name ) {
		Feature f = instance.FindFeatureByName(name);
		if (f == null)
			throw(new Exception("feature not available: " + name));
		return f;
	}

	public List<Feature> features { 
		get;
		private set;
	}

	/// <summary>
	/// _initialized turns true once the store reports ready; _versionChanged holds a version change
	/// reported before then, so the check can run later.
	/// </summary>
	private static bool _initialized = false;
	private	static bool _versionChanged;

	/// <summary>
	/// Can be called before the store is ready: the change is held in _versionChanged, and the
	/// ready handler's argument-less call then performs the check. It switches off every feature
	/// that is active but not purchased, such as one turned on by a voucher or by saved settings.
	/// </summary>
	public static void CheckFeaturesAfterUpdate(bool versionHasChanged = false) {
		if (versionHasChanged) {
			_versionChanged = true;
		}

		// check only after a version has been changed and the featuremanager is initialized
		if (!_initialized)
			return;
		if (!_versionChanged)
			return;

		// Cleared before the loop so each version change triggers the deactivation pass only once.
		_versionChanged = false;
		foreach (Feature f in instance.features) {
			if (f.isActive == true && f.isPurchased == false) {
				f.isActive = false;
				onNotification(Message.FeatureChanged, f);
			}
		}
	}

	/// <summary>
	/// Returns the first active subscription in list order. The Standard entry is added before
	/// Superpack, so Standard is reported if both are active.
	/// </summary>
	public static SubscriptionType IsSubscriptionActive() {
		foreach (Feature f in instance.features) {
			if (f.productType == UnityEngine.Purchasing.ProductType.Subscription && f.isActive == true) {
				return(f.subscriptionType);
			}
		}
		return(SubscriptionType.None);
	}

	/// <summary>
	/// Unknown names throw inside GetFeatureByName; otherwise the answer comes from the feature's
	/// own IsActiveOrSuper.
	/// </summary>
	public static bool IsFeatureActive( string name ) {
		Feature f = GetFeatureByName(name);
		if (f == null)
			return(false);
		bool rv = f.IsActiveOrSuper();
		return(rv);
	}

	/// <summary>
	/// The handler must be registered and the catalog built before Settings.Load, because Decode
	/// only fills in features that already exist and skips other keys.
	/// </summary>
	void Awake ()
	{
		Settings.Register("Features", new SettingHandler_Feature(this));
		features = new List<Feature>();
		createAvailableFeatures();

		Settings.Load();
	}

	void Start() {
		instance = this;
		Settings.onNotification += Settings_OnNotification;
		Purchaser.onNotification += purchaserNotification;
		Purchaser.buildStore(features);
	}

	/// <summary>
	/// Only HasLoaded is forwarded, as AllReady. With the store's ready handler, AllReady is
	/// therefore sent twice: once after settings load and once after the store is ready.
	/// </summary>
	void Settings_OnNotification(Settings.Message message) {
		switch (message) {
		case Settings.Message.HasLoaded:
			if (onNotification != null)
				onNotification(Message.AllReady, null);
			break;
		} // switch
	} // function




	/// <summary>
	/// Returns false for an empty code and true once the request is sent. The actual result arrives
	/// later through onNotification as VoucherAccepted or VoucherInvalid.
	/// </summary>
	public bool CheckVouchers ( string code ) {
		if (code.Length == 0)
			return false;
		NetRequest.APICallJson("voucher/validate", code, null, delegate(SimpleJSON.JSONNode N, string error) {
			if (N["valid"].AsBool) {
				foreach (var p in N["features"].AsObject) {
					Feature f = FindFeatureByName(p.Key);
					if (f != null) {
						// For subscriptions the voucher value is an expiry date, and the feature
						// is active while UtcNow is before it. Other features are OR-ed, so a
						// voucher can switch a feature on but never off: a value of false leaves
						// an active feature active.
						if (f.productType == UnityEngine.Purchasing.ProductType.Subscription) {
							f.validUntil = DateTime.Parse(p.Value);
							f.isActive = DateTime.UtcNow < f.validUntil;
						} else
							f.isActive |= p.Value.AsBool;
						onNotification(Message.FeatureChanged, f);
					}
				}
				// Saved once after every feature in the response has been applied.
				SaveState();
				if (onNotification != null)
					onNotification(Message.VoucherAccepted, null);
				AppAnalytics.Report("voucher.redeemed", new Dictionary<string, System.Object>() {
					{"code", code}
				});
			}
			else
				if (onNotification != null)
					onNotification(Message.VoucherInvalid, null);
		}, NetRequest.CachePolicy.Never);
		return(true);
	}

	// *********************************** Purchases *************************************
	// 
	void OnDestroy() {
		Settings.onNotification -= Settings_OnNotification;
		Purchaser.onNotification -= purchaserNotification;
	}

	/// <summary>
	/// "ready" syncs the whole catalog with the store; for "purchase-ok", details holds the bought
	/// product ID, which is matched as a feature name. All other messages are only logged.
	/// </summary>
	private void purchaserNotification(string msg, Purchaser purchaser, string details) {
		if (msg == null) {
			Debug.Log("purchaserNotification > msg is NULL");
			return;
		}

		Debug.Log ("purchaserNotification > "+msg);

		switch (msg) {
		case "ready":
			var products = Purchaser.instance.GetProducts ();
			if (products != null) {
				Debug.Log("checking productcollection ...");
				foreach (var prod in products.all) {
					Debug.Log("Product " + prod.definition.id);
					var f = FindFeatureByName(prod.definition.id);
					// When the purchaser returns subscription info, expiry decides both flags.
					// Without info, a receipt marks a one-time purchase as owned. With neither,
					// the current flags stay untouched, so voucher or saved state survives.
					f.price = prod.metadata.localizedPriceString;

					var info = purchaser.GetSubscriptionInfo(prod.definition.id);
					if (info != null) {
						// The remaining time is added to now: with 30 days left, validUntil
						// becomes 30 days from this moment in UTC.
						f.validUntil = DateTime.UtcNow + info.getRemainingTime();
						Debug.Log ("valid until " + f.validUntil);
						// Only Result.False counts as running; both True and Unsupported are
						// treated as expired and clear the flags.
						if (info.isExpired() == UnityEngine.Purchasing.Result.False) {
							Debug.Log (" + is active");
							f.isActive = true;
							f.isPurchased = true;
						} else {
							Debug.Log (" - expired");
							f.isActive = false;
							f.isPurchased = false;
						}
					} else if (prod.hasReceipt) {
						Debug.Log (" + purchased");
						f.isActive = true;
						f.isPurchased = true;
					} else {
						Debug.Log (" - not purchased");
					}
				}
			}
			// Order matters: state is saved, then _initialized lets CheckFeaturesAfterUpdate act,
			// then blocking is recomputed from the fresh subscription state before AllReady goes
			// out.
			SaveState();
			_initialized = true;
			CheckFeaturesForSubscription();
			CheckFeaturesAfterUpdate();
			if (onNotification != null)
				onNotification(Message.AllReady, null);
			break;
		case "purchase-ok":
			Feature feature = FindFeatureByName(details);
			if (feature != null) {
				feature.isActive = true;
				feature.isPurchased = true;
				SaveState();
				onNotification(Message.FeatureChanged, feature);
			} else {
				Debug.LogWarning("feature not found after purchasing - we should never get here!");
			}
			break;
		} // switch
	} // function

	/// <summary>
	/// Every flag is first reset to false so blocks from an earlier pass clear. An active Superpack
	/// then blocks every feature. An active Standard subscription blocks only features whose
	/// subscriptionType is not None, which here are the two subscription entries. With no active
	/// subscription nothing is blocked.
	/// </summary>
	private void CheckFeaturesForSubscription()
	{
		SubscriptionType subs = IsSubscriptionActive();
		foreach (Feature f in features) {
			f.isBlocked = false;
			switch (subs) {
			case SubscriptionType.Superpack:
				f.isBlocked = true;	// block all features, even superpacks
				break;
			case SubscriptionType.Standard:
				if (f.subscriptionType != SubscriptionType.None) {
					f.isBlocked = true;
				}
				break;
			} // switch
		} // foreach
	}

	/// <summary>
	/// Linear search with exact, case-sensitive string comparison; returns null when nothing
	/// matches.
	/// </summary>
	public Feature FindFeatureByName ( string nam ) {
		foreach (Feature f in features) {
			if (nam == f.name)
				return(f);
		}
		return(null);
	}

	private void SetFeature(Feature feature) {
		Feature f = FindFeatureByName(feature.name);
		if (f == null) {
			features.Add (feature);
			return;
		}
		f.CopyFrom(feature);
	}


	/// <summary>
	/// The ID goes straight to the purchaser; a successful buy comes back as "purchase-ok" in
	/// purchaserNotification.
	/// </summary>
	public void PurchaseProduct( string id ) {
		Purchaser.instance.BuyProductID(id);
	}
}
    
/// <summary>
/// Stores the feature flags under the "Features" key that FeatureManager registers with Settings.
/// </summary>
public class SettingHandler_Feature : SettingHandler
{
	private FeatureManager featureManager;

	public SettingHandler_Feature(FeatureManager fm) {
		featureManager = fm;
	}

	/// <summary>
	/// Writes one node per feature, keyed by its name, with active and purchased as 0 or 1.
	/// Subscriptions also get "expires" formatted as yyyy-MM-dd HH:mm:ss, which Decode parses back.
	/// </summary>
	public override void Encode(JSONClass N)
	{
		foreach (Feature f in featureManager.features)
		{
			var featureNode = new JSONClass();
			featureNode["active"].AsInt = (f.isActive) ? 1 : 0;
			featureNode["purchased"].AsInt = (f.isPurchased) ? 1 : 0;
			if (f.productType == UnityEngine.Purchasing.ProductType.Subscription)
				featureNode["expires"] = f.validUntil.ToString("yyyy-MM-dd HH:mm:ss");
			N[f.name] = featureNode;
		}
	}

	public override void Decode(JSONClass N) {
		foreach (KeyValuePair<string, JSONNode> e in N){
			UnityEngine.Debug.Log(e.Key + " " + (string)e.Value);

			// !! old style json was an array to key value - need to check for key
			Feature f = featureManager.FindFeatureByName(e.Key);
			if (f != null) {
				try {
					JSONNode fn = e.Value;
					// Saved active is OR-ed with the current flag, so loading can switch a feature
					// on but not off; purchased is overwritten outright. A failure is caught per
					// entry, so the remaining entries still load, though fields set before the
					// failure keep their new values.
					f.isActive = fn["active"].AsInt > 0 || f.isActive;
					f.isPurchased = fn["purchased"].AsInt > 0;
					if (f.productType == UnityEngine.Purchasing.ProductType.Subscription)
						f.validUntil = DateTime.Parse(fn["expires"]);
				}
				catch (Exception ex) {
					UnityEngine.Debug.LogWarning(ex);
				}
			}
		}
	}
}
