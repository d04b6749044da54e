using UnityEngine;

/// <summary>
/// The side a unit or interactable belongs to; units of one faction don't hurt each other.
/// </summary>
public class TagsComponent : MonoBehaviour
{
	public Faction.Id Faction;
}
