namespace Valrinix
{
	using System.Collections.Generic;

	/// <summary>
	/// Named entries of one type, such as the loaded maneuvers.
	/// </summary>
	public class TypeLibrary<T> where T : class
	{
		private readonly Dictionary<string, T> _entries = new Dictionary<string, T>();

		public void Clear()
		{
			_entries.Clear();
		}

		public T Find(string name)
		{
			T entry;
			return name != null && _entries.TryGetValue(name, out entry) ? entry : null;
		}

		public void Add(string name, T entry)
		{
			_entries[name] = entry;
		}
	}
}
