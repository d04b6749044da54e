using System.Collections;

namespace Shell
{
	/// <summary>
	/// A service with nothing of its own to start: it reports full progress one frame after
	/// ServicesManager starts it. Services with start-up work override StartService and raise
	/// serviceStartProgress to 1 when done.
	/// </summary>
	public abstract class BaseService : IService
	{
		public int serviceTier { get; set; }
		public float serviceStartProgress { get; protected set; }

		public virtual IEnumerator StartService()
		{
			yield return null;
			serviceStartProgress = 1f;
		}
	}
}
