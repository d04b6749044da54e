using UnityEngine;

/// <summary>
/// Base of the parts an Entity is built from (body, brain, engine, damage, sensors, abilities). The
/// entity sets <see cref="entity"/>, then calls Initialize (or Attach at runtime) and Detach.
/// </summary>
public class Module : MonoBehaviour, IModule
{
	protected Entity _entity;

	public Entity entity
	{
		get { return _entity; }
		set { _entity = value; }
	}

	public ModuleStates moduleState;

	/// <summary>
	/// Instances come from and go back to the ObjectPool.
	/// </summary>
	public bool isPoolable;

	public bool isInitialized { get; protected set; }

	protected bool _quit;

	public virtual void Initialize()
	{
		isInitialized = true;
	}

	public virtual void Attach()
	{
	}

	/// <summary>
	/// A detached module initializes again when an entity takes it next.
	/// </summary>
	public virtual void Detach()
	{
		isInitialized = false;
	}

	public virtual void OnDestroy()
	{
	}

	public virtual void ApplyStatTable()
	{
	}

	public virtual void AddModuleState(ModuleStates state)
	{
		ApplyState(state);
	}

	public virtual void RemoveModuleState(ModuleStates state)
	{
		UnApplyState(state);
	}

	/// <summary>
	/// True when any of the target states is held and none of the ignored ones.
	/// </summary>
	public bool HasState(ModuleStates targetStates, ModuleStates ignoredStates = ModuleStates.None)
	{
		return (moduleState & targetStates) != 0 && (moduleState & ignoredStates) == 0;
	}

	public void ApplyState(ModuleStates state)
	{
		moduleState |= state;
	}

	public void UnApplyState(ModuleStates state)
	{
		moduleState &= ~state;
	}

	public void ResetInitializedState()
	{
		isInitialized = false;
	}

	protected virtual void OnApplicationQuit()
	{
		_quit = true;
	}
}
