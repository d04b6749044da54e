/// <summary>
/// An object that CYObjectPool hands out and takes back.
/// </summary>
public interface CYPoolableType
{
	/// <summary>Called when the pool hands the object out.</summary>
	void ObjectPoolInit();

	/// <summary>Called when the object goes back into the pool.</summary>
	void ObjectPoolRecycle();
}
