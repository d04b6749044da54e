using System;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Buys shop bundles, droids and upgrades from the server. A bought item comes back in the
	/// reply's "player" object, which is folded into the player's data.
	/// </summary>
	public class ShopDataService : BaseService, IShopDataService
	{
		public event Action<List<ShopBundle>> OnUpgradesUpdated;
		public event Action<DroidRotationTemplate[]> OnDroidRotationUpdated;
		public event Action<IDictionary<ShopBundle.CategoryType, List<ShopBundle>>> OnShopBundleUpdated;

		public void Purchase(ShopBundle item, Action wait, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			Request("shopBuy", new JSON { {"bundleId", item.TemplateId} }, wait, success, error);
		}

		public void BuyDroid(DroidRotationTemplate droidRotation, Action wait, Action<DroidRotationTemplate, PlayerChange> success, Action<ResponseStatus> error)
		{
			Request("buyDroid", new JSON(), wait, change => success(droidRotation, change), error);
		}

		public void BuyUpgrade(string upgradeTemplateId, Action wait, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			Request("buyUpgrade", new JSON { {"upgradeId", upgradeTemplateId} }, wait, success, error);
		}

		protected void Request(string route, JSON body, Action wait, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			if (wait != null)
			{
				wait();
			}
			Network.Instance.Post(route, body, (result, response) =>
			{
				var status = result ? NetworkUtil.StringToStatus(response.ToString("status", string.Empty)) : ResponseStatus.UnknownNetworkError;
				if (status != ResponseStatus.Successful)
				{
					error(status);
				}
				else
				{
					var player = response.ToJSON("player");
					success(player != null ? ServicesManager.playerDataService.UpdatePlayerData(player) : new PlayerChange());
				}
			});
		}
	}
}
