using UnityEngine;

/// <summary>
/// Marks a widget as the target that a tutorial points at.
/// </summary>
public class TutorialTarget : MonoBehaviour
{
	public TutorialTargets target { get; protected set; }

	public void RegisterTarget(TutorialTargets target)
	{
		this.target = target;
	}
}
