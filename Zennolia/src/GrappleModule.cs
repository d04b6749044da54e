using UnityEngine;
using CustomExtensions;

/// <summary>
/// A grapple ability; the module it hands a grabbed object to (the other arm) shares its state.
/// The hand flies from the front socket along the heading and grabs the first grabbable it
/// reaches, which is then reeled in to the socket and held until released.
/// </summary>
public class GrappleModule : AbilityModule, IGrabbingObject
{
	public Module _otherModule;

	public GameObject _grappleHand;
	public float _grappleSpeed = 40f;
	public float _maxGrappleTime = 0.5f;
	public float _grabRadius = 1f;
	public float _throwSpeed = 30f;

	private GrappleHandScript _hand;
	private IGrabbableObject _heldObject;
	private Vector3 _launchDirection;
	private float _launchTimer;
	private bool _handReturning;

	public GameObject rootObject
	{
		get { return entity ? entity.gameObject : null; }
	}

	/// <summary>
	/// Launches the grapple: the ability stays active until it comes back.
	/// </summary>
	public void TriggerGrapple()
	{
		// One hand at a time; a new launch waits until the last one is back.
		if (_hand)
		{
			return;
		}
		base.ActivateAbility();
		Transform socket = GetSocket();
		_launchDirection = entity.body.forward;
		_launchTimer = 0f;
		_hand = gameObject.InstantiatePooled(_grappleHand, socket.position, socket.rotation).GetComponent<GrappleHandScript>();
		_hand.grappleModule = this;
		// The rope follows the body's heading but not the model's roll.
		_hand._ShipBody = entity.body.transform;
		_hand.InitializeGrapple(_maxGrappleTime);
	}

	/// <summary>
	/// A press while something is held throws it.
	/// </summary>
	public override void ActivateAbility()
	{
		if (_heldObject != null)
		{
			GrappleRelease(true);
			return;
		}
		base.ActivateAbility();
	}

	/// <summary>
	/// Lets go of what is held (a forceful release throws it along the heading and tells the
	/// passives), sends the hand back and ends the ability. The hand calls this on a miss.
	/// </summary>
	public void GrappleRelease(bool forceful = false)
	{
		IGrabbableObject held = _heldObject;
		_heldObject = null;
		if (held != null && held.rootObject)
		{
			Entity heldEntity = held as Entity;
			if (heldEntity)
			{
				entity.mobility.ReleaseHeldEntity(heldEntity);
			}
			held.ReleaseObject();
			if (forceful)
			{
				Rigidbody body = held.rootObject.GetComponent<Rigidbody>();
				if (body)
				{
					body.velocity = entity.body.forward * _throwSpeed;
				}
				PassivesController passives = entity.brain.GetPassivesController();
				if (passives)
				{
					passives.OnForcefulGrappleRelease(held.rootObject, GetSocket());
				}
			}
		}
		_handReturning = _hand != null;
		DeactivateAbility();
	}

	private void Update()
	{
		if (!_hand)
		{
			return;
		}
		Transform socket = GetSocket();
		if (_handReturning)
		{
			_hand.transform.position = Vector3.MoveTowards(_hand.transform.position, socket.position, _grappleSpeed * Time.deltaTime);
			if (_hand.transform.position == socket.position)
			{
				_handReturning = false;
				gameObject.DestroyPooled(_hand.gameObject);
				_hand = null;
				return;
			}
		}
		else if (_heldObject != null)
		{
			// A held object that is gone, or was taken from the grapple, ends the hold.
			if (!_heldObject.rootObject || !_heldObject.IsGrabbedBy(entity.gameObject))
			{
				GrappleRelease();
				return;
			}
			_heldObject.position = Vector3.MoveTowards(_heldObject.position, socket.position, _grappleSpeed * _heldObject.approachScalar * Time.deltaTime);
			_hand.transform.position = _heldObject.position;
		}
		else
		{
			_hand.transform.position += _launchDirection * _grappleSpeed * Time.deltaTime;
			_launchTimer += Time.deltaTime;
			if (!TryGrab(_hand.transform.position) && _launchTimer >= _maxGrappleTime)
			{
				_hand.GrappleReturn(false);
			}
		}
		_hand.SetSpriteScale((_hand.transform.position - socket.position).magnitude);
	}

	/// <summary>
	/// Grabs the first grabbable of another object whose solid collider the hand touches. An
	/// entity is held through this entity's mobility, which may refuse it.
	/// </summary>
	private bool TryGrab(Vector3 position)
	{
		foreach (Collider collider in Physics.OverlapSphere(position, _grabRadius, Physics.AllLayers, QueryTriggerInteraction.Ignore))
		{
			IGrabbableObject grabbable = collider.GetComponentInParent<IGrabbableObject>();
			if (grabbable == null || !grabbable.isGrabbable || grabbable.rootObject == entity.gameObject)
			{
				continue;
			}
			Entity grabbedEntity = grabbable as Entity;
			if (!grabbedEntity || entity.mobility.AttachHeldEntity(grabbedEntity))
			{
				_heldObject = grabbable;
				grabbable.GrabObject(this);
				_hand.GrappleReturn(true);
				return true;
			}
		}
		return false;
	}

	private Transform GetSocket()
	{
		var sockets = entity.body.GetSockets(Socket.InputType.FrontFiringWeapon);
		return sockets.Count > 0 ? sockets[0].transform : entity.body.transform;
	}
}
