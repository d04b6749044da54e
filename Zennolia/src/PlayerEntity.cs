using System;
using System.Collections.Generic;
using Shell;

/// <summary>
/// The player's ship. The camera and HUD hear when it is built and when it is torn down; the
/// mission hears just before it initialises, to put the loadout on it.
/// </summary>
public class PlayerEntity : Entity
{
	public static event Action<Entity> OnPlayerCreated;
	public static event Action<Entity> OnPlayerDestroyed;
	public static event Action<PlayerEntity> onWillInitializeEntity;

	/// <summary>
	/// The droids of the loadout, in slot order, as the HUD shows them and as their effects run.
	/// </summary>
	public DroidData[] droidPortraits = new DroidData[0];
	public List<DroidData> droidEffects = new List<DroidData>();

	/// <summary>
	/// One sub-entity per droid of the loadout, set up after the droids are registered.
	/// </summary>
	public List<DroidData> subEntities = new List<DroidData>();

	/// <summary>
	/// Flown as a mech: its body is a mech body.
	/// </summary>
	public bool isMech
	{
		get { return body != null && body.isMechBody; }
	}

	protected override void InitializeEntity()
	{
		bool wasInstantiated = isInstantiated;
		if (!wasInstantiated && onWillInitializeEntity != null) onWillInitializeEntity(this);
		base.InitializeEntity();
		CYTagsManager.SetTags(gameObject, new[] { "player", "validTarget" });
		if (!wasInstantiated && OnPlayerCreated != null) OnPlayerCreated(this);
	}

	protected override void UninitalizeEntity(bool perserveBodyModule = false)
	{
		bool wasInstantiated = isInstantiated;
		base.UninitalizeEntity(perserveBodyModule);
		if (wasInstantiated && OnPlayerDestroyed != null) OnPlayerDestroyed(this);
	}

	public void AssignDroidPortraits(DroidData[] droids)
	{
		droidPortraits = droids;
	}

	public void RegisterDroidEffectList(DroidData[] droids)
	{
		droidEffects.Clear();
		droidEffects.AddRange(droids);
	}

	public void SetupSubEntities()
	{
		subEntities.Clear();
		subEntities.AddRange(droidEffects);
	}
}
