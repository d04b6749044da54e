using System.Collections.Generic;
using Shell;

/// <summary>
/// The stack of input spaces: the top one takes the players' input. A menu pushes MenuSpace while
/// it is shown and pops it when it hides.
/// </summary>
public class InputManager : Singleton<InputManager>
{
	protected List<Shell.InputSpaces> _inputSpaces = new List<Shell.InputSpaces>();

	/// <summary>
	/// Indexed by PlayerNumber; index 0 is PlayerInputManager.InputScheme.GrubbyMouse, the touch and
	/// mouse scheme.
	/// </summary>
	public PlayerInputManager[] _PlayerInputManagers = { new PlayerInputManager(), new PlayerInputManager() };

	/// <summary>
	/// GameSpace while nothing is pushed.
	/// </summary>
	public Shell.InputSpaces activeInputSpace
	{
		get { return _inputSpaces.Count > 0 ? _inputSpaces[_inputSpaces.Count - 1] : Shell.InputSpaces.GameSpace; }
	}

	public void PushInputSpaceForAllPlayers(Shell.InputSpaces inputSpace)
	{
		_inputSpaces.Add(inputSpace);
	}

	/// <summary>
	/// Removes the latest push of inputSpace, so pushes and pops of several menus may interleave.
	/// </summary>
	public void PopInputSpaceForAllPlayers(Shell.InputSpaces inputSpace)
	{
		int index = _inputSpaces.LastIndexOf(inputSpace);
		if (index >= 0)
		{
			_inputSpaces.RemoveAt(index);
		}
	}
}
