/*
 * Service contract with one call that builds the level described by a LevelData.
 */
namespace Shell
{
	public interface ILevelDirectorService : IService
	{
		void BuildLevel(LevelData levelData);
	}
}
