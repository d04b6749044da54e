using System.Collections;
using DungeonGenerator;
using strange.extensions.context.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Builds a mission's dungeon: the dungeon template keyed by the level's id, or any playable
	/// one when there is none, is built under a new GameObject; the LevelDirector takes it and brings
	/// the player in, then LevelEvent.FinishedBuilding is dispatched with the built Level.
	/// </summary>
	public class LevelDirectorService : BaseService, ILevelDirectorService
	{
		[Inject(ContextKeys.CONTEXT_DISPATCHER)]
		public IEventDispatcher dispatcher { get; set; }

		public void BuildLevel(LevelData levelData)
		{
			DungeonTemplate template;
			if (!DungeonAssetLibrary.dungeonTemplates.TryGetValue(levelData.id, out template))
			{
				template = DungeonAssetLibrary.GetRandomDungeonTemplate();
			}
			DungeonBuilder builder = new GameObject("Level " + levelData.id).AddComponent<DungeonBuilder>();
			builder.dungeonDef = new DungeonDefinition { level = new Level(), template = template, builder = builder };
			builder.StartCoroutine(Build(builder, levelData));
		}

		protected IEnumerator Build(DungeonBuilder builder, LevelData levelData)
		{
			yield return builder.StartCoroutine(builder.Build(new RNG().Next()));
			// The player's ship comes in at the entrance and starts before the level is reported built.
			LevelDirector.Instance.StartLevel(builder.dungeonDef.level, levelData.mission, builder.entrance.edge);
			yield return null;
			dispatcher.Dispatch(LevelEvent.FinishedBuilding, builder.dungeonDef.level);
		}
	}
}
