using System.Collections;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Loads the analytics settings and adds the analytics prefabs that they name.
	/// </summary>
	public class AnalyticsService : BaseService, IAnalyticsService
	{
		public override IEnumerator StartService()
		{
			var settings = ServicesManager.LoadSettings<AnalyticsSettings>(AnalyticsSettings.kAssetPath);
			if (settings != null)
			{
				if (settings.Fabric != null)
				{
					Object.Instantiate(settings.Fabric);
				}
				if (settings.Crashlytics != null)
				{
					Object.Instantiate(settings.Crashlytics);
				}
			}
			serviceStartProgress = 1f;
			yield break;
		}
	}
}
