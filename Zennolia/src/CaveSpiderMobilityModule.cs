/*
 * Cave spider mobility that cannot itself be grabbed. It reports the Rigidbody on its target-mount
 * marker as the entity Rigidbody.
 */
using UnityEngine;

public class CaveSpiderMobilityModule : MobilityModule
{
    Rigidbody targetMountRigidbody;

    /// <summary>
    /// Null until Initialize has found the mount's Rigidbody.
    /// </summary>
    public override Rigidbody entityRigidbody => this.targetMountRigidbody;

	public override void Initialize()
	{
		base.Initialize();

        allowEntityToBeGrabbed = false;

        TransformPositionMarkerSocket targetMountMarkerSocket = this.entity.body.GetSockets(Socket.InputType.TransformPositionMarker)[0] as TransformPositionMarkerSocket;
        Transform targetMountTransform = targetMountMarkerSocket.referenceTransforms[(int)CaveSpiderPositionMarkers.TargetMount];
        targetMountRigidbody = targetMountTransform.GetComponent<Rigidbody>();
	}


}
