/// <summary>
/// Timing of tk2d sprite clips.
/// </summary>
public static class tk2dSpriteAnimationClipExtensions
{
	/// <summary>
	/// Seconds the clip plays for once.
	/// </summary>
	public static float Length(this tk2dSpriteAnimationClip clip)
	{
		return clip.fps > 0f ? clip.frameCount / clip.fps : 0f;
	}
}
