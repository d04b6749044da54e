using Shell;

namespace Zennolia
{
	/// <summary>
	/// Two droids side by side; the right one is null when only one is shown.
	/// </summary>
	public class DroidsCompareContent : LoadoutItemsCompareContent
	{
		public DroidData droidDataLeft;
		public DroidData droidDataRight;

		/// <summary>
		/// True when the new content shows on the left the droid now on the right.
		/// </summary>
		public bool IsSwappingToLeft(DroidsCompareContent content)
		{
			return droidDataRight != null && content.droidDataLeft != null && droidDataRight.Id == content.droidDataLeft.Id;
		}

		public bool IsSwappingToRight(DroidsCompareContent content)
		{
			return droidDataLeft != null && content.droidDataRight != null && droidDataLeft.Id == content.droidDataRight.Id;
		}
	}
}
