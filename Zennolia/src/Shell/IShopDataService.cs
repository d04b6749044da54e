/*
 * Declares shop purchasing. Purchase, BuyDroid and BuyUpgrade each take a wait callback plus
 * success and error callbacks. Three events publish updated upgrade lists, droid rotations and
 * bundles grouped by category, and ShopEvent names shop notifications.
 */
using System;
using System.Collections.Generic;

namespace Shell
{
	public interface IShopDataService: IService
	{
		event Action<List<ShopBundle>> OnUpgradesUpdated;
		event Action<DroidRotationTemplate[]> OnDroidRotationUpdated;
		event Action<IDictionary<ShopBundle.CategoryType, List<ShopBundle>>> OnShopBundleUpdated;

		void Purchase(ShopBundle item, Action wait, Action<PlayerChange> success, Action<ResponseStatus> error);
		void BuyDroid(DroidRotationTemplate droidRotation, Action wait, Action<DroidRotationTemplate, PlayerChange> success, Action<ResponseStatus> error);
		void BuyUpgrade(string upgradeTemplateId, Action wait, Action<PlayerChange> success, Action<ResponseStatus> error);
	}

	public enum ShopEvent
	{
		ShopDataRetrieved,
		ItemPurchased,
		RequestDone,
	}
}
