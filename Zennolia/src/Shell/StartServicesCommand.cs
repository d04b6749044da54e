using strange.extensions.command.impl;
using strange.extensions.context.api;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Runs on ContextEvent.START: adds the ServicesManager to the root GameObject and starts the
	/// services tier by tier.
	/// </summary>
	public class StartServicesCommand : Command
	{
		[Inject(ContextKeys.CONTEXT_VIEW)]
		public GameObject contextView { get; set; }

		public override void Execute()
		{
			var manager = contextView.AddComponent<ServicesManager>();
			ServicesManager.Inject(manager);
			manager.StartCoroutine(manager.StartServicesAsync());
		}
	}
}
