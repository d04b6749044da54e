/*
 * Reads the first tangent of this object's mesh on wake, including in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FindTangent : MonoBehaviour {

	void Awake()
	{
		MeshFilter mf = GetComponent<MeshFilter>();

		Vector4 tangent = mf.mesh.tangents[0];
	}

}
