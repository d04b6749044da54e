/*
 * Holds a snapshot of a Rigidbody's physics settings. CopyFromComponentToSaved records mass,
 * drags, gravity, kinematic flag, interpolation, collision detection and constraints, and
 * CopyFromSavedToComponent writes the same values back. GetBaseType names Rigidbody as the handled
 * type.
 */
using UnityEngine;
using System;

class RigidBodySavedProperties : IComponentSavedProperties
{
	Type _baseType = typeof(Rigidbody);

	float _mass;
	float _drag;
	float _angularDrag;
	bool _useGravity;
	bool _isKinematic;
	RigidbodyInterpolation _interpolation;
	CollisionDetectionMode _collisionDetectionMode;
	RigidbodyConstraints _constraints;

	public Type GetBaseType()
	{
		return _baseType;
	}
	
	public void CopyFromComponentToSaved(Component baseComponent)
	{
		// A component that is not a Rigidbody is ignored and leaves the saved values unchanged.
		Rigidbody rigidBody = baseComponent as Rigidbody;
		
		if(rigidBody != null)
		{
			_mass = rigidBody.mass;
			_drag = rigidBody.drag;
			_angularDrag = rigidBody.angularDrag;
			_useGravity = rigidBody.useGravity;
			_isKinematic = rigidBody.isKinematic;
			_interpolation = rigidBody.interpolation;
			_collisionDetectionMode = rigidBody.collisionDetectionMode;
			_constraints = rigidBody.constraints;
		}
	}
	
	/// <summary>
	/// Restoring before any save applies the field defaults: zero mass and drag, gravity and
	/// kinematic off, and the zero enum values.
	/// </summary>
	public void CopyFromSavedToComponent(Component baseComponent)
	{
		Rigidbody rigidBody = baseComponent as Rigidbody;
		
		if(rigidBody != null)
		{
			rigidBody.mass = _mass;
			rigidBody.drag = _drag;
			rigidBody.angularDrag = _angularDrag;
			rigidBody.useGravity = _useGravity;
			rigidBody.isKinematic = _isKinematic;
			rigidBody.interpolation = _interpolation;
			rigidBody.collisionDetectionMode = _collisionDetectionMode;
			rigidBody.constraints = _constraints;
		}
	}
}
