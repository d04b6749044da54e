using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;

namespace strange.examples.multiplecontexts.game
{
	public class StartAppCommand : Command
	{
		[Inject(ContextKeys.CONTEXT_VIEW)]
		public GameObject contextView { get; set; }

		[Inject(ContextKeys.CONTEXT)]
		public IContext context { get; set; }

		public override void Execute()
		{
			//If I'm loading within a context, then turn off all other AudioListeners
			if(context != Context.firstContext)
			{
				AudioListener[] listeners = UnityEngine.Object.FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
				int aa = listeners.Length;
				for(int a = 1; a < aa; a++)
				{
					listeners[a].enabled = false;
				}
			}
			
			//GameLoop will act as an ITimer and update Game using the timer events
			contextView.AddComponent<GameLoop>();
			// The GameLoop component is bound as the IGameTimer value, so later injections of
			// IGameTimer receive this instance. Anything injecting it must run after this command.
			IGameTimer timer = contextView.GetComponent<GameLoop>();
			
			//Map the ITimer to this instance
			injectionBinder.Bind<IGameTimer>().ToValue(timer);
			
			//Here we create the InGame HUD (as opposed to the Out of Game HUD)
			//Notice that no client code has to specify a valid position.
			//This is the responsibility of the view, which knows how to position itself.
			//Notice also that I don't return the View, but add it to the scene.
			GameObject scoreboard = new GameObject();
			scoreboard.name = "Scoreboard";
			scoreboard.AddComponent<ScoreboardView>();
			
			// Parenting the scoreboard under the context view ties it to this context's scene
			// root.
			scoreboard.transform.parent = contextView.transform;
		}
	}
}
