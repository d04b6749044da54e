using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.CrystalUnboxing: the crystal opened and what it gave. Callback runs once
	/// the popup has hidden.
	/// </summary>
	public class CrystalUnboxingContent
	{
		public CrystalTemplate crystalTemplate;
		public bool isDogfightCrystal;
		public bool playAnimation;
		public UpgradeData upgradeData;
		public int salvage;
		public int crashCoins;
		public int droidParts;
		protected Action _onDone;

		public CrystalUnboxingContent(CrystalTemplate crystalTemplate, bool isDogfightCrystal, bool playAnimation, UpgradeData upgradeData, int salvage, int crashCoins, int droidParts, Action onDone)
		{
			this.crystalTemplate = crystalTemplate;
			this.isDogfightCrystal = isDogfightCrystal;
			this.playAnimation = playAnimation;
			this.upgradeData = upgradeData;
			this.salvage = salvage;
			this.crashCoins = crashCoins;
			this.droidParts = droidParts;
			_onDone = onDone;
		}

		public void Callback()
		{
			if (_onDone != null)
			{
				_onDone();
			}
		}
	}
}
