using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator of a site (a main menu screen). On registration it tells the menus that its site
	/// is ready to be shown.
	/// </summary>
	public abstract class SiteController : EventMediator
	{
		public abstract SiteType siteType { get; }

		public override void OnRegister()
		{
			dispatcher.Dispatch(ZennoliaEvent.SiteInitialised, siteType);
		}

		public override void OnRemove()
		{
		}

		protected virtual void OnEnable()
		{
		}
	}
}
