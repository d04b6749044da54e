/// <summary>
/// A pooled object that gameplay code takes and gives back within a frame (the containers of
/// trigger and collision bookkeeping); its pool is kept apart from the other pooled types.
/// </summary>
public class ReusablePrioritizedObjectBase<T> : ReusableObjectBase<T> where T : ReusablePrioritizedObjectBase<T>, new()
{
}
