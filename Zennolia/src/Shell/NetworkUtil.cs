using System;

namespace Shell
{
	public static class NetworkUtil
	{
		/// <summary>
		/// Server statuses are the ResponseStatus names in camel case ("successful",
		/// "notEnoughResources"); anything else is Unknown.
		/// </summary>
		public static ResponseStatus StringToStatus(string status)
		{
			ResponseStatus result;
			return Enum.TryParse(status, true, out result) && !char.IsDigit(status[0]) ? result : ResponseStatus.Unknown;
		}
	}
}
