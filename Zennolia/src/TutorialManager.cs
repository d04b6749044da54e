using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs each tutorial once: a later request for a tutorial already run is ignored unless forced.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
	/// <summary>
	/// A tutorial that has been started.
	/// </summary>
	public class Tutorial
	{
		public string id;
	}

	protected HashSet<string> _ranTutorials = new HashSet<string>();

	/// <summary>
	/// The tutorial last started; null before any.
	/// </summary>
	public Tutorial activeTutorial { get; protected set; }

	public bool isTutorialActive
	{
		get { return activeTutorial != null; }
	}

	public void RunTutorial(string key, bool force)
	{
		if (force || !_ranTutorials.Contains(key))
		{
			_ranTutorials.Add(key);
			activeTutorial = new Tutorial { id = key };
			Debug.Log(string.Format("[TutorialManager] Run tutorial '{0}'.", key));
		}
	}
}
