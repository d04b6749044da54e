// The start: plays the engine's part as the first scene would. It creates the root GameObject with
// the game's RootContextView, runs frames and lets Debug.Log print the game's log. The loading
// labels and progress that the services dispatch have no log of their own, so they are printed
// here as a loading screen would show them.
using System;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Nothing in the game quits by itself: the run ends this many frames after the services start.
	/// </summary>
	const int kFramesAfterStart = 60;
	const int kMaxFrames = 10000;

	public static int Main()
	{
		new GameObject("RootContextView", typeof(RootContextView));
		IEventDispatcher dispatcher = RootContextView.rootContext.dispatcher;
		float progress = -1f;
		dispatcher.AddListener(ShellEvent.AllServicesStartProgress, evt =>
		{
			if ((float)evt.data != progress)
			{
				progress = (float)evt.data;
				Console.WriteLine("Frame {0}: services {1:P0}", Time.frameCount, progress);
			}
		});
		dispatcher.AddListener(ShellEvent.ServiceTierStatusMessageChanged, evt => Console.WriteLine("Frame {0}: {1}", Time.frameCount, evt.data));
		dispatcher.AddListener(ShellEvent.AllServicesDidStart, () => Console.WriteLine("Frame {0}: AllServicesDidStart", Time.frameCount));

		EngineLoop.RunUntil(() => EngineLoop.quitRequested || ServicesManager.servicesDidStart, kMaxFrames);
		EngineLoop.RunUntil(() => EngineLoop.quitRequested, kFramesAfterStart);
		return ServicesManager.servicesDidStart && EngineLoop.exceptions.Count == 0 ? 0 : 1;
	}
}
