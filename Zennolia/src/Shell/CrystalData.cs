using System;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// A blue crystal in one of the player's appraisal slots.
	/// </summary>
	public class CrystalData
	{
		/// <summary>
		/// Empty: no crystal in the slot; Unowned: a slot not bought yet; Pending: waiting for
		/// analysis; InProgress: being analysed; Completed: ready to claim.
		/// </summary>
		public enum State
		{
			Empty,
			Unowned,
			Pending,
			InProgress,
			Completed,
		}

		protected DateTime _appraisalEndTime;

		public CrystalData()
		{
		}

		public CrystalData(int slot)
		{
			Slot = slot;
		}

		public long Id { get; set; }
		public string TemplateId { get; set; }
		public int Slot { get; set; }
		/// <summary>
		/// The level whose run found the crystal.
		/// </summary>
		public string Mission { get; set; }
		/// <summary>
		/// The whole analysis time of the crystal.
		/// </summary>
		public TimeSpan appraisalTimeSpan { get; set; }
		public bool isAppraising { get; set; }

		/// <summary>
		/// Seconds of appraisal left, counted down on server time; 0 when done.
		/// </summary>
		public long remainingSeconds
		{
			get { return Math.Max(0L, (long)Math.Ceiling((_appraisalEndTime - Network.serverDateTime).TotalSeconds)); }
			set { _appraisalEndTime = Network.serverDateTime.AddSeconds(value); }
		}

		public SlotStatus Status
		{
			get { return string.IsNullOrEmpty(TemplateId) ? SlotStatus.NotFilled : SlotStatus.Filled; }
		}

		public State state
		{
			get
			{
				if (Status != SlotStatus.Filled)
				{
					return State.Empty;
				}
				if (!isAppraising)
				{
					return State.Pending;
				}
				return remainingSeconds > 0 ? State.InProgress : State.Completed;
			}
		}

		public CrystalTemplate GetTemplate()
		{
			return ServicesManager.gameDataService.GetCrystalTemplate(TemplateId);
		}

		public static explicit operator CrystalData(JSON json)
		{
			return new CrystalData
			{
				TemplateId = json.ToString("gameData", string.Empty),
				Slot = json.ToInt("slot"),
				Mission = json.ToString("mission", string.Empty),
				appraisalTimeSpan = TimeSpan.FromSeconds(json.ToLong("appraisalSeconds")),
				isAppraising = json.ToBoolean("appraising"),
				remainingSeconds = json.ToLong("remainingSeconds")
			};
		}
	}
}
