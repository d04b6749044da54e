namespace Shell
{
	public class PublicProfile
	{
	}
}
