using System.Collections;
using DungeonGenerator;

namespace Shell
{
	/// <summary>
	/// Loads the dungeon catalogue (themes, zones, dungeon templates, squads and the bundles'
	/// assets) and the room templates before the game needs them.
	/// </summary>
	public class DungeonAssetService : BaseService, IDungeonAssetService
	{
		public override IEnumerator StartService()
		{
			yield return DungeonAssetLibrary.LoadAssetMetadataAsync(null);
			yield return DungeonAssetLibrary.LoadSquadData();
			yield return DungeonAssetLibrary.LoadAssetReferencesAsync(null);
			RoomTemplateLibrary.LoadTemplates();
			serviceStartProgress = 1f;
		}
	}
}
