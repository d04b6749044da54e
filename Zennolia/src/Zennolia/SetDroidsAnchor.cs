/*
 * Two anchors from which droid setting can open.
 */
namespace Zennolia
{
	public enum SetDroidsAnchor
	{
		AnalysisPanel,
		DefensiveLoadout
	}
}
