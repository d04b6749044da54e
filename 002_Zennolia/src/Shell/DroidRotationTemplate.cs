namespace Shell
{
	public class DroidRotationTemplate
	{
	}
}
