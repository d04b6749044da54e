using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs each tutorial once: a later request for a tutorial already run is ignored unless forced.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
	protected HashSet<string> _ranTutorials = new HashSet<string>();

	public void RunTutorial(string key, bool force)
	{
		if (force || !_ranTutorials.Contains(key))
		{
			_ranTutorials.Add(key);
			Debug.Log(string.Format("[TutorialManager] Run tutorial '{0}'.", key));
		}
	}
}
