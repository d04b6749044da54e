using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Root of the Zennolia menus. Holds the common icons, one sprite per CommonIcon member.
	/// </summary>
	public class ZennoliaController : MonoBehaviour
	{
		protected static ZennoliaController _instance;

		[SerializeField]
		protected Sprite[] _commonIcons = new Sprite[0];

		protected virtual void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// Null while no controller is loaded or when the icon has no sprite.
		/// </summary>
		public static Sprite GetCommonIcon(CommonIcon icon)
		{
			if (_instance == null || (int)icon >= _instance._commonIcons.Length)
			{
				return null;
			}
			return _instance._commonIcons[(int)icon];
		}
	}
}
