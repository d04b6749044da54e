using strange.extensions.context.impl;

namespace Shell
{
	/// <summary>
	/// The root GameObject's view of the first scene. Awake creates the program's one context and
	/// keeps it in rootContext; Start launches it, once every object of the scene has woken, so
	/// their listeners hear the start.
	/// </summary>
	public class RootContextView : ContextView
	{
		public static RootContext rootContext { get; private set; }

		protected virtual void Awake()
		{
			DontDestroyOnLoad(gameObject);
			rootContext = new RootContext(this);
		}

		protected virtual void Start()
		{
			rootContext.Launch();
		}
	}
}
