using System;
using UnityEngine;

/// <summary>
/// The rules of this build: what a debug or special build turns on.
/// </summary>
public class SpecialBuildRulesManager : Singleton<SpecialBuildRulesManager>
{
	[Serializable]
	public class BuildSettings
	{
		public bool _enableDebugControls = Debug.isDebugBuild;
	}

	[SerializeField]
	protected BuildSettings _buildSettings = new BuildSettings();

	public BuildSettings GetBuildSettings()
	{
		return _buildSettings;
	}
}
