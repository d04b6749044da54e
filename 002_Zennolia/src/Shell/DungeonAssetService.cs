namespace Shell
{
	public class DungeonAssetService : BaseService, IDungeonAssetService
	{
	}
}
