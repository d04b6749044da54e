using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Shell
{
	public interface IIAPService : IService
	{
		/// <summary>
		/// The listener hears the store's product list now, if it is known, and on every change.
		/// </summary>
		void ListenForPurchaseItems(Action<IList<IapTemplate>> listener);
		void UnlistenForPurchaseItems(Action<IList<IapTemplate>> listener);
		void Purchase(string templateId, Action wait, Action<PlayerChange> success, Action<PurchaseFailureReason> fail);
	}
}
