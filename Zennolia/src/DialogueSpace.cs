/// <summary>
/// Where dialogue is spoken; the value indexes DialogueController.dialogueSpaceSettings.
/// </summary>
public enum DialogueSpace
{
	Mission,
	Shell
}
