/*
 * The holder given to GrabObject; GrappleModule reports its entity's object as the root.
 */
using UnityEngine;

public interface IGrabbingObject
{
	GameObject rootObject { get; }
}
