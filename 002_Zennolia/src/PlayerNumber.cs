/// <summary>
/// Indexes InputManager._PlayerInputManagers; index 0 is the touch and mouse scheme.
/// </summary>
public enum PlayerNumber
{
	ONE = 1
}
