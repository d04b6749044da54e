/// <summary>
/// Holds an id plus English and Japanese text, all overridable.
/// </summary>
public class TextData {
	public virtual string Id { get; set; }
	public virtual string EN { get; set; }
	public virtual string JP { get; set; }
}
