using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Keeps the sprites and DJ objects of the remote asset bundles by name once they are set. Droid
	/// portraits load from Resources ("Portraits/" and the droid id). No web is reachable here, so
	/// an external texture fails to load.
	/// </summary>
	public class RemoteAssetService : BaseService, IRemoteAssetService
	{
		public const string kPortraitPath = "Portraits/";

		protected Dictionary<string, Sprite> _icons = new Dictionary<string, Sprite>();
		protected Dictionary<string, Sprite> _portraits = new Dictionary<string, Sprite>();
		protected GameObject[] _djs = new GameObject[0];

		public event Action<GameObject[]> onDidReceiveDjs;

		public string shopIconsABName { get { return "shopicons"; } }
		public string conversationPortraitsABName { get { return "conversationportraits"; } }
		public string djsABName { get { return "djs"; } }

		public void SetIcons(Sprite[] sprites)
		{
			foreach (var sprite in sprites)
			{
				SetIcon(sprite);
			}
		}

		public void SetIcon(Sprite sprite)
		{
			_icons[sprite.name] = sprite;
		}

		public Sprite GetIcon(string iconName)
		{
			Sprite sprite;
			_icons.TryGetValue(iconName ?? string.Empty, out sprite);
			return sprite;
		}

		public void SetConversationPortraits(Sprite[] sprites)
		{
			foreach (var sprite in sprites)
			{
				_portraits[sprite.name] = sprite;
			}
		}

		public Sprite GetConversationPortrait(string portrait)
		{
			Sprite sprite;
			_portraits.TryGetValue(portrait ?? string.Empty, out sprite);
			return sprite;
		}

		public void SetDJs(GameObject[] djs)
		{
			_djs = djs;
			if (onDidReceiveDjs != null)
			{
				onDidReceiveDjs(djs);
			}
		}

		public GameObject[] GetDJs()
		{
			return _djs;
		}

		public IEnumerator LoadDroidPortrait(string droidId, Action<Sprite> onPortraitLoaded)
		{
			var request = Resources.LoadAsync<Sprite>(kPortraitPath + droidId);
			yield return request;
			onPortraitLoaded(request.asset as Sprite);
		}

		public IEnumerator LoadExternalTexture(string url, Action<bool, Texture2D> cbOnTextureLoaded)
		{
			yield return null;
			cbOnTextureLoaded(false, null);
		}
	}
}
