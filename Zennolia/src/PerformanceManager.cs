/// <summary>
/// Keeps the display quality level chosen for this device.
/// </summary>
public class PerformanceManager
{
	public static int qualityLevel { get; set; }
}
