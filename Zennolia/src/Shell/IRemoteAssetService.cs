/*
 * Declares a store of remotely supplied art. The three name properties identify sources, Set
 * methods hand in sprites and DJ objects, Get methods look them up (sprites by name), and
 * onDidReceiveDjs announces DJ objects.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Shell
{
    public interface IRemoteAssetService : IService
    {
	    string shopIconsABName { get; }
	    string conversationPortraitsABName { get; }
	    string djsABName { get; }

		event Action<GameObject[]> onDidReceiveDjs;

	    void SetIcons ( Sprite[] sprites );
	    void SetIcon ( Sprite sprite );
	    Sprite GetIcon ( string iconName );
	    void SetConversationPortraits ( Sprite[] sprite );
		Sprite GetConversationPortrait ( string portrait );
		void SetDJs ( GameObject[] djs );
		GameObject[] GetDJs ();
		/// <summary>
		/// Both loaders return an IEnumerator and report their result through a callback; the
		/// texture callback receives a bool alongside the Texture2D.
		/// </summary>
		IEnumerator LoadDroidPortrait (string droidId, Action<Sprite> onPortraitLoaded);
		IEnumerator LoadExternalTexture(string url, Action<bool, Texture2D> cbOnTextureLoaded);
    }
}
