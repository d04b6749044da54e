/*
 * Runs a door that Start forces open, which can close at once, when the first objective of the
 * active mission completes, or later once no player is in its trigger. While closed, it takes
 * damage until it reaches maxDamage and then reopens. _doorClosed gates both OpenDoor and
 * CloseDoor, so their sounds, animations and collider changes run only on a real change of state.
 * _closePending and _playerInCollision are fed by the entity trigger callbacks and let Update
 * finish a deferred close. Both door animations end by refreshing every grid update, so pathing
 * matches the door's new state.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlastDoor : MonoBehaviour, IDamageCollider, IEntityTriggerCollisionListener
{
	/// <summary>
	/// The bool only hosts an inspector button. Clicking it calls OpenDoor, and the next one calls
	/// TestCloseDoor.
	/// </summary>
	[InspectorButton("OpenDoor", ButtonWidth = 90)]
	public bool _testOpenDoor;

	[InspectorButton("TestCloseDoor", ButtonWidth = 90)]
	public bool _testCloseDoor;

	/// <summary>
	/// Damage a closed door must take before it reopens. It is also the full-scale value for the
	/// damage color blend.
	/// </summary>
	public float maxDamage;

	public List<CYPathGridUpdate> gridUpdates = new List<CYPathGridUpdate>();
	
	public AnimationClip openDoorClip;
	public AnimationClip closeDoorClip;
	
	public AudioClipReference openSound;
	public AudioClipReference closeSound;

	//	Used to toggle Pinch colliders	
	public List<Collider> pinchColliders = new List<Collider>();
	
	public Collider controlBoxCollider;
	public Animation controlAnimator;
	public AnimationClip controlClose;
	public AnimationClip controlOpen;

	// Colors
	public ColorPercents controlDamageColors = new ColorPercents();			//	Percents that correspond to color blending index
	public List<MaterialColorAnimatorHelper> colorAnimators = new List<MaterialColorAnimatorHelper>();	//	These will change with the percentage
	
	/// <summary>
	/// Accumulates only while the door is closed, and is reset to zero once it reaches maxDamage.
	/// </summary>
	protected float _currDamage;
	protected bool _doorClosed;
	
	public bool closeDoorOnMissionComplete;
	
	/// <summary>
	/// Set when a close is requested while a player is in the trigger. Update completes the close
	/// after the player leaves, and OpenDoor cancels it.
	/// </summary>
	private bool _closePending;
	private bool _playerInCollision;
	
	public void TestCloseDoor()
	{
		CloseDoor(null);
	}
	
	// Use this for initialization
	public void Start ()
	{
		if (closeDoorOnMissionComplete)
		{
			if (Singleton<MissionManager>.Exists)
			{
				// Only the first objective is hooked, so the active mission needs at least one
				// objective here.
				Mission.Objective missionObjective = Singleton<MissionManager>.Instance.activeMission.objectives[0];
				missionObjective.OnObjectiveCompleted += CloseDoor;
			}
		}
		
		// Each DamageColliderChild in the hierarchy is given this door through SetParent.
		foreach(DamageColliderChild damageColliderChildren in GetComponentsInChildren<DamageColliderChild>())
		{
			damageColliderChildren.SetParent(this);
		}
		
		// The door starts shut, so open it
		_doorClosed = true;
		// _doorClosed must be true before this call, or OpenDoor's guard would skip the sound,
		// animation and collider changes.
		OpenDoor();
	}
	
	public void Update()
	{
		// A deferred close finishes on the first frame with no player in the trigger.
		if(_closePending && !_playerInCollision)
		{
			CloseDoor(null);
		}
	}
	
	public void OnDestroy()
	{
		if (ApplicationStatusManager.ApplicationHasQuit)
		{
			return;
		}
	}
	
	public void OpenDoor()
	{
		// Only a closed door is opened. On an already open door, the call instead cancels any
		// pending close, so a later Update won't shut it.
		if(_doorClosed)
		{
			// Clip parameters
			AudioClipCollection openClipCollection = openSound;
			Vector3 openPoint = transform.position;
			float openTime = openDoorClip.length;
			
			// Play/Animate everything
			AudioSourceManager.PlayClipAtPoint(openClipCollection, openPoint, -1f, false, true, openTime);
			// The control box collider is off while the door is open; CloseDoor turns it back on.
			controlBoxCollider.enabled = false;
			AnimationUtilities.PlayWithCallback(GetComponent<Animation>(), openDoorClip, OpenDoorComplete);
			_doorClosed = false;
			
			// Pinch colliders are off while the door is open and on while it is closed.
			foreach(Collider donkeyKong in pinchColliders)
			{
				donkeyKong.enabled = false;
			}
			
			// The control plays controlClose as the door opens, and controlOpen as it closes.
			controlAnimator.Play(AnimationUtilities.GetCachedName(controlClose));
		}
		else if(_closePending)
		{
			_closePending = false;
		}
	}
	
	public void OpenDoorComplete(AnimationClip clip)
	{
		
		// Runs when the open clip ends, so the path grid is refreshed after the door has finished
		// moving.
		foreach(CYPathGridUpdate cy in gridUpdates)
		{
			cy.Refresh();
		}
		
	}
	
	public void CloseDoorWaitForPlayer()
	{
		// Ignored if the door is already closed or a close is pending. Otherwise it closes now, or
		// defers while a player is inside the trigger.
		if(!_doorClosed && !_closePending)
		{		
			if(_playerInCollision)
			{
				_closePending = true;
			}
			else
			{
				CloseDoor(null);
			}
		}
	}
	
	/// <summary>
	/// The parameter lets this be subscribed to OnObjectiveCompleted. The objective itself is never
	/// read, and the internal callers pass null.
	/// </summary>
	public void CloseDoor(Mission.Objective objective)
	{
		if(!_doorClosed)
		{
			// Clearing the flag here stops Update from calling this again once the close has
			// happened.
			_closePending = false;
			_doorClosed = true;
			
			// Clip parameters
			AudioClipCollection closeClipCollection = closeSound;
			Vector3 closePoint = transform.position;
			float closeTime = closeDoorClip.length;
			
			// Play/Animate everything
			AudioSourceManager.PlayClipAtPoint(closeClipCollection, closePoint, -1f, false, true, closeTime);
			controlBoxCollider.enabled = true;
			AnimationUtilities.PlayWithCallback(GetComponent<Animation>(), closeDoorClip, OpenCloseComplete);
			
			foreach(Collider jumanji in pinchColliders)
			{
				jumanji.enabled = true;
			}

			controlAnimator.Play(AnimationUtilities.GetCachedName(controlOpen));
		}
	}
	
	/// <summary>
	/// Callback for the end of the close clip; it does the same grid refresh as OpenDoorComplete.
	/// </summary>
	public void OpenCloseComplete(AnimationClip clip)
	{
		
		foreach(CYPathGridUpdate cy in gridUpdates)
		{
			cy.Refresh();
		}
		
	}
	
	// Damage
	public bool DealDamage(DamageInfo damage, bool recycleIfInvalid)
	{
		// Damage counts only while the door is closed. An open door still recycles the DamageInfo
		// and returns true.
		if(_doorClosed)
		{
			_currDamage += damage._damageValue;
			
			// Percentage of door damage amount
			float percent = Mathf.Clamp01(_currDamage / maxDamage);
			controlDamageColors.UpdatePercent(percent);
			
			Color colorDamage = controlDamageColors.GetCurrentColor();
			foreach(MaterialColorAnimatorHelper animator in colorAnimators)
			{
				animator.colorAnimationTarget = colorDamage;
			}
			
			// Reaching maxDamage opens the door and resets _currDamage.
			if(_currDamage >= maxDamage)
			{
				// Reset before OpenDoor, so the next closed period starts counting from zero.
				_currDamage = 0f;
				OpenDoor();
				ReaperBrain.TeleportToPlayer();
			}
		}
		
		// Recycled whatever recycleIfInvalid says, since every hit is treated as handled and
		// returns true.
		damage.Recycle();
		
		return true;
	}
	
	public bool CanReceiveDamage(Vector3 damageDirection)
	{
		return true;
	}
	
	// IDamageable
	public GameObject rootParent
	{
		// Unity's bool conversion treats a destroyed component as false, so this yields null after
		// destruction.
		get { return this ? gameObject : null; }
	}
	
	public bool canBeDamaged
	{
		get { return true; }
	}
	
	public void OnEntityTriggerEnter(Entity triggerEntity)
	{
		// Only entities tagged "player" affect the deferred close.
		if (CYTagsManager.CheckTag(triggerEntity.gameObject, "player"))
		{
			_playerInCollision = true;
		}
	}
	
	public void OnEntityTriggerExit(Entity triggerEntity)
	{
		if (CYTagsManager.CheckTag(triggerEntity.gameObject, "player"))
		{
			_playerInCollision = false;
		}
	}
}
