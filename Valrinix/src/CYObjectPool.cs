using System.Collections.Generic;

/// <summary>
/// Pool of reusable objects. It grows by blockSize objects (at least one) whenever it runs dry.
/// With fillNow false nothing is made in the constructor, so a subclass can set itself up first.
/// </summary>
public class CYObjectPool<T> where T : class, CYPoolableType, new()
{
	private readonly Stack<T> _free = new Stack<T>();
	private readonly int _blockSize;

	public CYObjectPool(int startSize, int blockSize, bool fillNow)
	{
		_blockSize = blockSize;
		if (fillNow && startSize > 0)
			AddObjects(startSize);
	}

	public virtual T NewObject()
	{
		if (_free.Count == 0)
			AddObjects(_blockSize > 0 ? _blockSize : 1);
		if (_free.Count == 0)
			return null;
		T obj = _free.Pop();
		obj.ObjectPoolInit();
		return obj;
	}

	public virtual void Recycle(T obj)
	{
		obj.ObjectPoolRecycle();
		_free.Push(obj);
	}

	protected virtual void AddObjects(int count)
	{
		for (int i = 0; i < count; ++i)
			_free.Push(new T());
	}
}
