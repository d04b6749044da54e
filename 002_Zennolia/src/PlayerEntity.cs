using System;

/// <summary>
/// The player's ship. The camera and HUD hear when it is built and when it is torn down.
/// </summary>
public class PlayerEntity : Entity
{
	public static event Action<Entity> OnPlayerCreated;
	public static event Action<Entity> OnPlayerDestroyed;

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
		base.InitializeEntity();
		if (!wasInstantiated && OnPlayerCreated != null) OnPlayerCreated(this);
	}

	protected override void UninitalizeEntity(bool perserveBodyModule = false)
	{
		bool wasInstantiated = isInstantiated;
		base.UninitalizeEntity(perserveBodyModule);
		if (wasInstantiated && OnPlayerDestroyed != null) OnPlayerDestroyed(this);
	}
}
