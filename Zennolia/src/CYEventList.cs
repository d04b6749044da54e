/// <summary>
/// The queue of CY events an object has received, as a list to drain.
/// </summary>
public class CYEventList
{
	private CYEventManager _manager;

	public int Count
	{
		get { return _manager.Count; }
	}

	public CYEvent Remove()
	{
		return _manager.Remove();
	}

	public static explicit operator CYEventList(CYEventManager manager)
	{
		return manager == null ? null : new CYEventList { _manager = manager };
	}
}
