/*
 * A component that holds one inspector-assigned Transform and has no behaviour of its own.
 */
using UnityEngine;

public class ModuleChildReference : MonoBehaviour
{
	public Transform transformActual;
}
