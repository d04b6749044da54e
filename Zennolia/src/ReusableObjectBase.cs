using System.Collections.Generic;

/// <summary>
/// A plain object taken from and given back to a pool of its type. NewObject calls ObjectPoolInit,
/// Recycle calls ObjectPoolRecycle; recycling an object that is not in use does nothing.
/// </summary>
public class ReusableObjectBase<T> where T : ReusableObjectBase<T>, new()
{
	private static Stack<T> _pool = new Stack<T>();

	public bool inUse { get; private set; }

	public static T NewObject()
	{
		T obj = _pool.Count > 0 ? _pool.Pop() : new T();
		obj.inUse = true;
		obj.ObjectPoolInit();
		return obj;
	}

	public static void Recycle(T obj)
	{
		if (obj == null || !obj.inUse) return;
		obj.inUse = false;
		obj.ObjectPoolRecycle();
		_pool.Push(obj);
	}

	public virtual void Recycle()
	{
		Recycle((T)this);
	}

	public virtual void ObjectPoolInit()
	{
	}

	public virtual void ObjectPoolRecycle()
	{
	}
}
