namespace Shell
{
	public class ExpertSectorProgress
	{
	}
}
