namespace Shell
{
	/// <summary>
	/// Readies the object pool before play, so the first pooled spawn of a level does not create it.
	/// </summary>
	public class ObjectPoolService : BaseService, IObjectPoolService
	{
		public void Precache()
		{
			Singleton<CustomExtensions.ObjectPool>.Instance.enabled = true;
		}
	}
}
