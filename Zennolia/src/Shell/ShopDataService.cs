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

		protected DroidRotationTemplate[] _droidRotation;
		protected Dictionary<ShopBundle.CategoryType, List<ShopBundle>> _bundles;
		protected Action<DroidRotationTemplate[]> _onDroidRotationUpdated;
		protected Action<IDictionary<ShopBundle.CategoryType, List<ShopBundle>>> _onShopBundleUpdated;

		/// <summary>
		/// A listener added once the shop data is known hears it at once.
		/// </summary>
		public event Action<DroidRotationTemplate[]> OnDroidRotationUpdated
		{
			add { _onDroidRotationUpdated += value; if (_droidRotation != null) value(_droidRotation); }
			remove { _onDroidRotationUpdated -= value; }
		}

		public event Action<IDictionary<ShopBundle.CategoryType, List<ShopBundle>>> OnShopBundleUpdated
		{
			add { _onShopBundleUpdated += value; if (_bundles != null) value(_bundles); }
			remove { _onShopBundleUpdated -= value; }
		}

		/// <summary>
		/// Reads the shop's catalogue (Resources/ShopData.json): the bundles by id, sorted by
		/// category and order, and the droid pack rotation, whose index is its DroidShopId.
		/// </summary>
		public override System.Collections.IEnumerator StartService()
		{
			var bundles = new Dictionary<ShopBundle.CategoryType, List<ShopBundle>>();
			foreach (ShopBundle.CategoryType category in Enum.GetValues(typeof(ShopBundle.CategoryType)))
			{
				bundles[category] = new List<ShopBundle>();
			}
			var rotation = new DroidRotationTemplate[Enum.GetValues(typeof(DroidShopId)).Length];
			UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(IAPService.kShopDataPath);
			if (asset != null)
			{
				JSON data = new JSON(asset.text);
				JSON bundleData = data.ToJSON("bundles", new JSON());
				foreach (string id in bundleData.fields.Keys)
				{
					ShopBundle bundle = (ShopBundle)bundleData.ToJSON(id);
					bundle.TemplateId = id;
					bundles[bundle.Category].Add(bundle);
				}
				foreach (JSON json in data.ToArray<JSON>("droidRotation"))
				{
					DroidRotationTemplate droidRotation = (DroidRotationTemplate)json;
					rotation[(int)droidRotation.Type] = droidRotation;
				}
			}
			foreach (List<ShopBundle> list in bundles.Values)
			{
				list.Sort((a, b) => a.Order.CompareTo(b.Order));
			}
			_bundles = bundles;
			_droidRotation = rotation;
			if (_onShopBundleUpdated != null)
			{
				_onShopBundleUpdated(_bundles);
			}
			if (_onDroidRotationUpdated != null)
			{
				_onDroidRotationUpdated(_droidRotation);
			}
			yield return null;
			serviceStartProgress = 1f;
		}

		public void Purchase(ShopBundle item, Action wait, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			Request("shopBuy", new JSON { {"bundleId", item.TemplateId} }, wait, success, error);
		}

		public void BuyDroid(DroidRotationTemplate droidRotation, Action wait, Action<DroidRotationTemplate, PlayerChange> success, Action<ResponseStatus> error)
		{
			Request("buyDroid", new JSON { {"packId", droidRotation.TemplateId} }, wait, change => success(droidRotation, change), error);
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
					// Folded in as the player data service folds its own replies, so that the
					// change and affordability events reach the screens; the change is kept for success.
					var change = new PlayerChange();
					Action<PlayerChange> keep = playerChange => change = playerChange;
					ServicesManager.playerDataService.OnPlayerDataDidChange += keep;
					ServicesManager.playerDataService.HandlePlayerUpdated(response);
					ServicesManager.playerDataService.OnPlayerDataDidChange -= keep;
					success(change);
				}
			});
		}
	}
}
