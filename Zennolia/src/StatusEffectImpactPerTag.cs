/// <summary>
/// Pairs a tag with a value that effect data adds when the afflicted entity carries that tag.
/// </summary>
[System.Serializable]
public class StatusEffectImpactPerTag
{
	public string _tag;
	public float _addedImpactValue;
}
