// Stands in for the Unity engine: LayerMask over a layer name table holding Unity's built-in layers, and any
// other name the code asks for, in the next free user layer.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] _builtins = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		static string[] _names = NewTable();

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		static string[] NewTable()
		{
			string[] names = new string[32];
			_builtins.CopyTo(names, 0);
			return names;
		}

		internal static void Reset() { _names = NewTable(); }

		public static int NameToLayer(string layerName)
		{
			int index = System.Array.IndexOf(_names, layerName);
			if (index < 0 && !string.IsNullOrEmpty(layerName))
			{
				index = System.Array.IndexOf(_names, null, 8);
				if (index >= 0)
				{
					_names[index] = layerName;
				}
			}
			return index;
		}

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? _names[layer] ?? "" : ""; }

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
