using UnityEngine;
using WyrmTale;

/// <summary>
/// A running mission: the objectives the player has to complete in the level.
/// </summary>
public class Mission : MonoBehaviour
{
	/// <summary>
	/// One objective of the mission; spotted once the player has seen its target.
	/// </summary>
	public class Objective
	{
		public ObjectiveData data;

		public bool hasBeenSpotted;

		/// <summary>
		/// How many of the objective's quantity are done.
		/// </summary>
		public int progress;

		public Objective()
		{
		}

		public Objective(ObjectiveData data)
		{
			this.data = data;
		}

		public bool isCompleted { get; private set; }

		public event System.Action<Objective> OnObjectiveCompleted;

		/// <summary>
		/// Completes the objective once; listeners hear it the first time only.
		/// </summary>
		public void Complete()
		{
			if (!isCompleted)
			{
				isCompleted = true;
				OnObjectiveCompleted?.Invoke(this);
			}
		}
	}

	public System.Collections.Generic.List<Objective> objectives = new System.Collections.Generic.List<Objective>();

	public Level level;

	public long[] consumableIds;

	/// <summary>
	/// True once every objective is completed; a mission with no objectives never completes.
	/// </summary>
	public bool isCompleted
	{
		get { return objectives.Count > 0 && objectives.TrueForAll(objective => objective.isCompleted); }
	}

	/// <summary>
	/// Readies the objectives for play: nothing spotted or done yet.
	/// </summary>
	public void Prepare()
	{
		foreach (Objective objective in objectives)
		{
			objective.hasBeenSpotted = false;
			objective.progress = 0;
		}
	}

	public enum ObjectiveActionType
	{
		Kill,
		Warp,
	}

	/// <summary>
	/// How enemies appear in open space during the mission. The settings are kept as the mission
	/// data gives them and handed to the space enemy spawner, which reads its own keys.
	/// </summary>
	public class SpaceEnemySettings
	{
		public JSON values = new JSON();

		/// <summary>
		/// A null settings object gives null.
		/// </summary>
		public static explicit operator JSON(SpaceEnemySettings settings)
		{
			return settings == null ? null : settings.values;
		}

		/// <summary>
		/// A null JSON gives default settings.
		/// </summary>
		public static explicit operator SpaceEnemySettings(JSON json)
		{
			return new SpaceEnemySettings { values = json ?? new JSON() };
		}
	}
}
