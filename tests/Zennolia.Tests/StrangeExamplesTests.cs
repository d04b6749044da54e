/*
 * Tests the multiple-contexts example: a Game context built beside a Main context, both hosted on
 * ContextView objects. Listeners on each dispatcher write the events they hear to one log. The
 * cross-context bridge is how GAME_COMPLETE and REMOVE_SOCIAL_CONTEXT reach Main's listeners. A
 * second test builds Game alone to check the audio listeners.
 */
using System.Collections.Generic;
using strange.examples.multiplecontexts.game;
using strange.examples.multiplecontexts.main;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	public class StrangeExamplesTests
	{
		/// <summary>
		/// The Game context of the multiple-contexts example, which the code does not hold. It names
		/// no events for starting, replaying, losing a ship or removing the social context, so these
		/// are bound to plain keys.
		/// </summary>
		class GameContext : MVCSContext
		{
			public GameContext(MonoBehaviour view) : base(view)
			{
			}

			protected override void mapBindings()
			{
				injectionBinder.Bind<IScore>().To<ScoreKeeper>().ToSingleton();
				// Once drops this binding after START has fired a single time.
				commandBinder.Bind(ContextEvent.START).To<StartAppCommand>().To<StartGameCommand>().Once();
				commandBinder.Bind("ShipDestroyed").To<ShipDestroyedCommand>();
				commandBinder.Bind(GameEvent.GAME_OVER).To<GameOverCommand>();
				commandBinder.Bind("Replay").To<ReplayGameCommand>();
				commandBinder.Bind("RemoveSocial").To<RemoveSocialContextCommand>();
				// Events with these keys that Game dispatches also reach Main's dispatcher.
				crossContextBridge.Bind(MainEvent.GAME_COMPLETE).Bind(MainEvent.REMOVE_SOCIAL_CONTEXT);
			}
		}

		static AudioListener[] AddListeners()
		{
			// Two listeners, so the test can see whether the context switches off the extra one.
			return new[] { new GameObject("Ears1").AddComponent<AudioListener>(), new GameObject("Ears2").AddComponent<AudioListener>() };
		}

		[Fact]
		public void GameContextRunsTheExampleCommandsAndTellsTheMainContext()
		{
			EngineLoop.Reset();
			AudioListener[] listeners = AddListeners();
			MVCSContext main = new MVCSContext(new GameObject("Main").AddComponent<ContextView>());
			var log = new List<string>();
			foreach (MainEvent key in new[] { MainEvent.GAME_COMPLETE, MainEvent.REMOVE_SOCIAL_CONTEXT })
			{
				main.dispatcher.AddListener(key, (IEvent e) => log.Add(e.type + " " + e.data));
			}

			GameObject view = new GameObject("Game");
			GameContext game = new GameContext(view.AddComponent<ContextView>());
			foreach (GameEvent key in new[] { GameEvent.LIVES_CHANGE, GameEvent.GAME_OVER, GameEvent.RESTART_GAME })
			{
				game.dispatcher.AddListener(key, (IEvent e) => log.Add(e.type + " " + e.data));
			}
			GameLoop loop = view.GetComponent<GameLoop>();
			// The GameLoop component on the view is the object bound as the timer.
			Assert.Same(loop, game.injectionBinder.GetInstance<IGameTimer>());
			Assert.NotNull(view.transform.Find("Scoreboard").GetComponent<ScoreboardView>());
			// When Main exists first, Game leaves the first listener on and turns the second off.
			// The last test shows both stay on when Game is first.
			Assert.True(listeners[0].enabled);
			Assert.False(listeners[1].enabled);
			EngineLoop.Run(3);
			Assert.True(loop.elapsed > 0f);

			for (int i = 0; i < 3; i++)
			{
				// Three losses take lives from 3 to 0. The third loss ends the game, which sends
				// GAME_COMPLETE and stops the timer.
				game.dispatcher.Dispatch("ShipDestroyed");
			}
			float stoppedAt = loop.elapsed;
			EngineLoop.Run(3);
			Assert.Equal(stoppedAt, loop.elapsed);
			// Replay restores the lives and restarts the timer. The next loss therefore logs lives
			// 2 again, and elapsed ends below stoppedAt after one frame.
			game.dispatcher.Dispatch("Replay");
			game.dispatcher.Dispatch("ShipDestroyed");
			game.dispatcher.Dispatch("RemoveSocial");
			EngineLoop.Run(1);

			// The commands of an event run before its listeners hear it.
			Assert.Equal(new[] { "LIVES_CHANGE 2", "LIVES_CHANGE 1", "LIVES_CHANGE 0", "GAME_COMPLETE 0", "GAME_OVER ", "RESTART_GAME ", "LIVES_CHANGE 2", "REMOVE_SOCIAL_CONTEXT " }, log);
			Assert.True(loop.elapsed > 0f && loop.elapsed < stoppedAt);
		}

		[Fact]
		public void GameAsTheFirstContextLeavesTheAudioListenersOn()
		{
			EngineLoop.Reset();
			AudioListener[] listeners = AddListeners();
			new GameContext(new GameObject("Game").AddComponent<ContextView>());
			Assert.True(listeners[0].enabled && listeners[1].enabled);
		}
	}
}
