using UnityEngine;
using WyrmTale;

/// <summary>
/// A grid point held by reference, equal to any other with the same x and y, so it works as a
/// list entry and a dictionary key. Stored in JSON as {"x":..,"y":..}.
/// </summary>
public class IntVec2Ref
{
	public int x;
	public int y;

	public IntVec2Ref(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public IntVec2Ref(IntVec2Ref rhs) : this(rhs.x, rhs.y)
	{
	}

	public override bool Equals(object obj)
	{
		IntVec2Ref other = obj as IntVec2Ref;
		return other != null && other.x == x && other.y == y;
	}

	public override int GetHashCode()
	{
		return x * 7919 + y;
	}

	public static implicit operator Vector2(IntVec2Ref v)
	{
		return new Vector2(v.x, v.y);
	}

	public static implicit operator JSON(IntVec2Ref v)
	{
		JSON json = new JSON();
		json["x"] = v.x;
		json["y"] = v.y;
		return json;
	}

	public static explicit operator IntVec2Ref(JSON json)
	{
		return new IntVec2Ref(json.ToInt("x", 0), json.ToInt("y", 0));
	}

	public static IntVec2Ref[] Array(JSON[] array)
	{
		IntVec2Ref[] points = new IntVec2Ref[array.Length];
		for (int i = 0; i < array.Length; ++i)
		{
			points[i] = (IntVec2Ref)array[i];
		}
		return points;
	}
}
