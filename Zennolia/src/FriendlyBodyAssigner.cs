using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class FriendlyBodyAssigner : MonoBehaviour
{
	void Start()
	{
		// Waits until the end of the frame so the Body components exist before they are read.
		StartCoroutine(DelayedInitialization());
	}
	
	private IEnumerator DelayedInitialization()
	{
		//This is lazy, but the Body component doesn't exist unless it's Attached; those events aren't exposed by PooledGameObject and don't have to be.
		yield return new WaitForEndOfFrame();

		// A pooled list, returned with Recycle once both passes are done.
		var entities = ReusablePrioritizedObjectBase<ReusableContainer<List<Entity>, Entity>>.NewObject();
		gameObject.GetComponentsInAllChildren<Entity>(entities.container);
		// Every entity under this object becomes friendly to every sensor and weapon under it,
		// including its own body.
		SetAISensorsModulesFriendly(entities.container);
		SetProjectileWeaponModulesFriendly(entities.container);
		entities.Recycle();
	}
	
	private void SetAISensorsModulesFriendly(List<Entity> entities)
	{
		var sensors = GetComponentsInChildren<AISensorsModule>();
		foreach (var sensor in sensors)
		{
			//Add all the 'entities' Bodies as friendlies to this AISensorsModule
			foreach (var entity in entities)
				sensor.AddFriendlyBody(entity.body);
		}
	}

	private void SetProjectileWeaponModulesFriendly(List<Entity> entities)
	{
		var weaponsContainer = ReusablePrioritizedObjectBase<ReusableContainer<List<ProjectileWeaponModule>, ProjectileWeaponModule>>.NewObject();
		gameObject.GetComponentsInAllChildren(weaponsContainer.container);
		for( int i = 0; i < weaponsContainer.Count; i++)
		{
			ProjectileWeaponModule weapon = weaponsContainer.container[i];
			//Add all the 'entities' Bodies as friendlies to this ProjectileWeaponModule
			foreach (var entity in entities)
				weapon.AddFriendlyBody(entity.body);
		}
        weaponsContainer.Recycle();
	}
}
