/*
 * Chains two tk2d animations: an event in the first animation starts the second, and the second's
 * completion returns the parent object to the pool.
 */
using CustomExtensions;
using UnityEngine;

public class AcidSplashEffectScript : MonoBehaviour {
	public tk2DAnimationHooks _animationTwoTK2D;
	private tk2DAnimationHooks _animationOneTK2D;
	
	public void Awake() {
		_animationOneTK2D = GetComponent<tk2DAnimationHooks>();
		if (_animationOneTK2D) {
			_animationOneTK2D.animationEventTriggered += PlayHighSplash;
		}
		
		if (_animationTwoTK2D) {
			_animationTwoTK2D.animationComplete += KillObject;
		}
	}
	
	public void PlayHighSplash(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frameIndex) {
		_animationTwoTK2D.PlayDefault(true);
		// Removing before adding keeps KillObject subscribed only once when the event fires
		// repeatedly.
		_animationTwoTK2D.animationComplete -= KillObject;
		_animationTwoTK2D.animationComplete += KillObject;
	}
	
	void KillObject() {
		gameObject.DestroyPooled(transform.parent.gameObject);
	}
	
	void KillObject(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
		gameObject.DestroyPooled(transform.parent.gameObject);
	}
}
