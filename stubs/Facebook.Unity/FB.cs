// Stand-in for the Facebook SDK for Unity (sign-in and social). The game's code so far only imports
// the namespace; the members of FB come with the code that calls them.
namespace Facebook.Unity
{
	public static class FB
	{
	}
}
