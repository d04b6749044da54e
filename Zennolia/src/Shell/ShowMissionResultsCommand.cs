using strange.extensions.command.impl;
using Zennolia;

namespace Shell
{
	/// <summary>
	/// Runs on ShellEvent.MissionComplete and MissionFail: shows the mission results popup with the
	/// mission's MissionCompleteContent.
	/// </summary>
	public class ShowMissionResultsCommand : EventCommand
	{
		public override void Execute()
		{
			dispatcher.Dispatch(PopupType.MissionComplete, evt.data);
		}
	}
}
