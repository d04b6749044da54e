using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// View of a site; its mediator derives from SiteController.
	/// </summary>
	public class SiteView : View
	{
		protected override void Awake()
		{
			base.Awake();
		}
	}
}
