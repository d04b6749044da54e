/*
 * Tags a GameObject with an integer turret number set in the Inspector.
 */
using UnityEngine;

public class ShipTurretID : MonoBehaviour
{
	public int turretID;
}
