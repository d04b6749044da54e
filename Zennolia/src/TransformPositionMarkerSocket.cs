/// <summary>
/// A socket whose reference transforms mark positions on the body (e.g. where a grabbed target is held).
/// </summary>
public class TransformPositionMarkerSocket : Socket
{
}
