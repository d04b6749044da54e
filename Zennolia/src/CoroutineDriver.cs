using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs a coroutine and the coroutines it yields from inside one Unity coroutine, so the whole
/// chain can be stopped and resumed as one. A routine yielding StartCoroutine's result runs the
/// nested routine to its end before going on.
/// </summary>
public class CoroutineDriver
{
	public class Routine
	{
		internal IEnumerator enumerator;
	}

	readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();

	/// <summary>The first routine started becomes the root; later ones run when yielded.</summary>
	public Routine StartCoroutine(IEnumerator routine)
	{
		if (_routines.Count == 0)
		{
			_routines.Push(routine);
		}
		return new Routine { enumerator = routine };
	}

	public IEnumerator UpdateInCoroutine()
	{
		while (Step())
		{
			yield return null;
		}
	}

	/// <summary>Runs until the innermost routine waits a frame; false once every routine has ended.</summary>
	bool Step()
	{
		while (_routines.Count > 0)
		{
			IEnumerator top = _routines.Peek();
			if (!top.MoveNext())
			{
				_routines.Pop();
				continue;
			}
			Routine nested = top.Current as Routine;
			if (nested != null)
			{
				_routines.Push(nested.enumerator);
				continue;
			}
			return true;
		}
		return false;
	}
}
