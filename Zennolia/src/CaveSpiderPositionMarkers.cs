/// <summary>
/// Indices of a cave spider's TransformPositionMarkerSocket reference transforms.
/// </summary>
public enum CaveSpiderPositionMarkers
{
	TargetMount
}
