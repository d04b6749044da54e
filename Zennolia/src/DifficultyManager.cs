using UnityEngine;

/// <summary>
/// The difficulty settings: how much the damage the player takes is scaled.
/// </summary>
public class DifficultyManager : Singleton<DifficultyManager>
{
	[System.Serializable]
	public class DamageScalarSetting
	{
		public string _name;
		public float _damageScalar = 1f;
	}

	public DamageScalarSetting[] damageScalarSettings = { new DamageScalarSetting { _name = "Normal", _damageScalar = 1f } };
	public int currentSettingIndex;

	public DamageScalarSetting GetCurrentDamageScalar()
	{
		return damageScalarSettings[Mathf.Clamp(currentSettingIndex, 0, damageScalarSettings.Length - 1)];
	}
}
