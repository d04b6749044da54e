/// <summary>
/// Every producer makes Glob gunk; the acid handler knows it as Blob and the gunk handler as Gun,
/// so those names share Glob's value.
/// </summary>
public enum GunkTypes
{
	Glob = 0,
	Blob = 0,
	Gun = 0,
	Gunk = 1
}
