using Zennolia;

/// <summary>
/// Scene references for the popup that asks before the cloud account is taken: those of the yes/no
/// popup.
/// </summary>
public class CrossDeviceConfirmationView : ConfirmationView
{
}
