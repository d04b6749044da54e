/*
 * Drives the visuals of a grapple hand. On enable it stores the rope-hit sprite's scale and rest
 * length, then starts launch effects two frames later unless a return already began. Each frame
 * its rotation follows the module's model root or the ship body, and the sprite parent is kept
 * level. GrappleReturn swaps launch visuals for hit visuals once, until OnPoolDisable clears the
 * flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;

public class GrappleHandScript: MonoBehaviour 
{
	public Transform _SpriteParent;
	public tk2dSpriteAnimator _RopeLaunchAnimation;
	public tk2dSpriteAnimator _RopeHitAnimation;
	public Transform _OriginPoint;
	public Transform _EndPoint;

	[HideInInspector] public Transform _ShipBody;			//Set manually from grapple module
	[HideInInspector] public GrappleModule grappleModule;

	private Vector3 _defaultScale;
	private float _defaultLength;
	private bool _returning;

	private void Start()
	{
		OnPoolEnable();							//I don't know why, but pool isn't calling this like it's supposed to.
	}

	private void OnPoolEnable()
	{
		_defaultScale = _RopeHitAnimation.transform.localScale;
		// This rest length is the reference that SetSpriteScale stretches against.
		_defaultLength = (_OriginPoint.position - _EndPoint.position).magnitude;

		StartCoroutine(StartLaunchEffects());
	}

	public void OnPoolDisable()
	{
		_RopeHitAnimation.gameObject.SetActive(false);
		_RopeLaunchAnimation.gameObject.SetActive(false);
		_returning = false;
	}

	private void Update()
	{
		if (grappleModule != null)
		{
			transform.rotation = grappleModule.entity.body.modelSpaceRoot.rotation;
		}

		if (_ShipBody != null)
		{
			// When both references are set, the ship body wins because it is applied last.
			transform.rotation = _ShipBody.rotation;
		}

		Vector3 noYRope = _SpriteParent.forward;

		// Setting world up and then restoring forward levels the sprite parent around the vertical
		// axis.
		_SpriteParent.transform.up = Vector3.up;
		_SpriteParent.transform.forward = noYRope;
	}

	private IEnumerator StartLaunchEffects()
	{
		int frameCount = 0;

		while (frameCount < 2)
		{
			frameCount++;
			yield return null;
		}

		// If GrappleReturn ran during the two-frame wait, launch effects are skipped.
		if (!_returning)
		{
			_RopeLaunchAnimation.gameObject.SetActive(true);
			_RopeLaunchAnimation.Play();
			GetComponentInChildren<ParticleSystem>().Play();
		}
	}

	public void InitializeGrapple(float maxGrappleTime)
	{
		// Borrows a pooled list; it must be recycled after use.
		var tkAnims = ReusablePrioritizedObjectBase<ReusableContainer<List<tk2DAnimationHooks>, tk2DAnimationHooks>>.NewObject();
		_RopeLaunchAnimation.gameObject.GetComponentsInAllChildren(tkAnims.container, true);

		for (int i = 0; i < tkAnims.Count; i++)
		{
			var eachTk = tkAnims.container[i];
			eachTk.SetLength(maxGrappleTime);
		}

		tkAnims.Recycle();
	}

	public void GrappleReturn(bool success) 
	{
		// Repeated calls are ignored until the pool resets this flag.
		if (_returning) {
			return;
		}

		if (success) {
			GetComponentInChildren<Animation>().Play("Closing");
		} else 
		{
			if (grappleModule != null)
			{
				grappleModule.GrappleRelease();
			}
		}

		GetComponentInChildren<ParticleSystem>().Stop();

		_RopeLaunchAnimation.gameObject.SetActive(false);
		_RopeHitAnimation.gameObject.SetActive(true);
		_RopeHitAnimation.Play();
	
		_returning = true;
	}

	public void SetSpriteScale(float distance)
	{
		Vector3 scale = _defaultScale;
		// Example: rest length 2 and distance 5 stretch x to 2.5 times the default.
		scale.x *= (distance / _defaultLength);
		_RopeHitAnimation.transform.localScale = scale;
	}
}
