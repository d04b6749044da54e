/*
 * Draws a line image from its parent node toward a target, either a given transform or the next
 * sibling of its parent, by rotating and stretching its own transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MissionMapConnector : MonoBehaviour
{
	public Image image;
	public Transform lastTarget;
	
	
	public static MissionMapConnector prefab { get { return MissionMapSettings.GetConnectorPrefab (); } }

	/// <summary>
	/// Instantiates the configured prefab under node without keeping its world position.
	/// </summary>
	public static MissionMapConnector Create(Transform node)
	{
		MissionMapConnector connector = GameObject.Instantiate(prefab.gameObject).GetComponent<MissionMapConnector>();
		connector.transform.SetParent(node, false);
		return connector;
	}
	
	public virtual void Connect(Transform target=null, float scale=1f)
	{
		if (target != null) {
			// Passing its own transform counts as having no target.
			if (transform == target) {
				target = null;
			}
		} else {
			// have no target to connect to, so find one from our sibling structure
			Transform parent = transform.parent;
			Transform grandparent = parent == null ? null: parent.parent;
			if (grandparent != null) {
				int index = parent.GetSiblingIndex ();
				int childIndex = index + 1;
				if (childIndex < grandparent.childCount) {
					target = grandparent.GetChild (childIndex);
				}
			}
		}
		
		
		bool hasTarget = target != null;
		// The image is hidden when there is no target.
		image.enabled = hasTarget;
		
		if (hasTarget) {
			// Scale and rotation are reset first so that InverseTransformPoint measures the target
			// in an unrotated, unit-scale frame; the image's unit width is then stretched by the x
			// scale to the scaled distance.
			transform.localScale = Vector3.one;
			transform.localRotation = Quaternion.identity;
			image.rectTransform.sizeDelta = new Vector2(1f, image.rectTransform.sizeDelta.y);
			
			Vector3 targetLocalPosition = transform.InverseTransformPoint(target.position);
			Vector3 localDelta = targetLocalPosition;
			Vector3 localDir = localDelta.normalized;
			float distance = localDelta.magnitude * scale;
			transform.localRotation = Quaternion.FromToRotation(Vector3.right, localDir);
			transform.localScale = new Vector3 (distance, 1, 1);
		}
		
		lastTarget = target;
	}
}
