using strange.extensions.mediation.impl;

namespace strange.examples.multiplecontexts.game
{
	/// <summary>
	/// The in-game HUD; it registers with the context of the context view it is placed under.
	/// </summary>
	public class ScoreboardView : View
	{
	}
}
