using System.Collections.Generic;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ProgressDisplay: the downloads to follow, in order.
	/// </summary>
	public class ProgressDisplayContent
	{
		public IEnumerable<IProgressIndicator> progressIndicators;

		public ProgressDisplayContent(IEnumerable<IProgressIndicator> progressIndicators)
		{
			this.progressIndicators = progressIndicators;
		}
	}
}
