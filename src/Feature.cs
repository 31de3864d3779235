using System;
using UnityEngine.Purchasing;

/// <summary>
/// One feature that can be bought in the store, as a product or a subscription.
/// </summary>
public class Feature
{
	public string name;
	public ProductType productType;
	public SubscriptionType subscriptionType;
	public IDs idList;
	public bool isActive;
	public bool isPurchased;
	// Set while the active subscription rules out buying this feature.
	public bool isBlocked;
	public DateTime validUntil;
	public string price;

	/// <summary>
	/// A feature is usable when it is active itself, or when the Superpack subscription or the
	/// "superuser" feature, which include every feature, is active.
	/// </summary>
	public bool IsActiveOrSuper()
	{
		if (isActive || FeatureManager.IsSubscriptionActive() == SubscriptionType.Superpack)
			return true;
		Feature super = FeatureManager.instance.FindFeatureByName("superuser");
		return super != null && super.isActive;
	}

	public void CopyFrom(Feature other)
	{
		name = other.name;
		productType = other.productType;
		subscriptionType = other.subscriptionType;
		idList = other.idList;
		isActive = other.isActive;
		isPurchased = other.isPurchased;
		isBlocked = other.isBlocked;
		validUntil = other.validUntil;
		price = other.price;
	}
}
