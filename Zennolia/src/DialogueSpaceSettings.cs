using System;

/// <summary>
/// Per-space dialogue settings, set in the inspector; DialogueController hands out the current
/// space's.
/// </summary>
[Serializable]
public class DialogueSpaceSettings
{
}
