/*
 * Wraps a List or HashSet in an object from the shared pool: NewObject hands one out, Recycle
 * clears it through ObjectPoolRecycle before it goes back on the stack, so a reused container
 * always starts empty. Add, Remove, Contains, Count and enumeration pass straight to the wrapped
 * collection.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A pooled List or HashSet; it is emptied when recycled.
/// </summary>
public class ReusableContainer<TCollection, TItem> : ReusablePrioritizedObjectBase<ReusableContainer<TCollection, TItem>>, IEnumerable<TItem>
	where TCollection : ICollection<TItem>, new()
{
	public TCollection container = new TCollection();

	public int Count
	{
		get { return container.Count; }
	}

	public void Add(TItem item)
	{
		container.Add(item);
	}

	public bool Remove(TItem item)
	{
		return container.Remove(item);
	}

	public bool Contains(TItem item)
	{
		return container.Contains(item);
	}

	public void Clear()
	{
		container.Clear();
	}

	public override void ObjectPoolRecycle()
	{
		container.Clear();
	}

	public IEnumerator<TItem> GetEnumerator()
	{
		return container.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return container.GetEnumerator();
	}
}
