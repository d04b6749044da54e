// Stands in for StrangeIoC: commands and the command binder (strange.extensions.command.api/impl).
using System;
using System.Collections.Generic;
using strange.extensions.command.api;
using strange.extensions.context.api;
using strange.extensions.dispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;

namespace strange.extensions.command.api
{
	public interface ICommand
	{
		object data { get; set; }
		bool retain { get; }
		bool cancelled { get; }
		void Execute();
		void Retain();
		void Release();
		void Fail();
		void Cancel();
	}

	public interface ICommandBinder
	{
		ICommandBinding Bind(object key);
		void Unbind(object key);
		void ReactTo(object key, object data);
		void ReleaseCommand(ICommand command);
		void Stop(object key);
	}

	public interface ICommandBinding
	{
		/// <summary>
		/// This binding offers only To, Once and InSequence, whereas StrangeIoC's command binding
		/// also offers Pooled, among other options.
		/// </summary>
		ICommandBinding To<T>() where T : ICommand;
		ICommandBinding To(Type command);
		ICommandBinding Once();
		ICommandBinding InSequence();
	}
}

namespace strange.extensions.command.impl
{
	public class Command : ICommand
	{
		[Inject] public ICommandBinder commandBinder { get; set; }
		[Inject] public IInjectionBinder injectionBinder { get; set; }
		public object data { get; set; }
		public bool retain { get; private set; }
		public bool cancelled { get; private set; }

		public virtual void Execute()
		{
			throw new NotImplementedException("You must override the Execute method in every Command");
		}

		/// <summary>Keeps the command running after Execute returns, until Release.</summary>
		public virtual void Retain()
		{
			retain = true;
		}

		public virtual void Release()
		{
			retain = false;
			if (commandBinder != null)
			{
				commandBinder.ReleaseCommand(this);
			}
		}

		/// <summary>Ends the sequence this command runs in.</summary>
		public virtual void Fail()
		{
			if (commandBinder != null)
			{
				commandBinder.Stop(this);
			}
		}

		public void Cancel()
		{
			cancelled = true;
		}
	}

	public class EventCommand : Command
	{
		[Inject(ContextKeys.CONTEXT_DISPATCHER)] public IEventDispatcher dispatcher { get; set; }
		[Inject] public IEvent evt { get; set; }
	}

	public class CommandBinding : ICommandBinding
	{
		public CommandBinding(object key)
		{
			this.key = key;
		}

		public object key { get; private set; }
		public List<Type> commands { get; } = new List<Type>();
		public bool isOneOff { get; private set; }
		public bool isSequence { get; private set; }

		public ICommandBinding To<T>() where T : ICommand
		{
			return To(typeof(T));
		}

		public ICommandBinding To(Type command)
		{
			commands.Add(command);
			return this;
		}

		public ICommandBinding Once()
		{
			isOneOff = true;
			return this;
		}

		public ICommandBinding InSequence()
		{
			isSequence = true;
			return this;
		}
	}

	/// <summary>
	/// Runs the commands bound to an event when its dispatcher triggers it. A command is created and
	/// injected (its IEvent is the event), executed, and released unless it retained itself. In a
	/// sequence each command starts when the one before is released, and Fail or Cancel ends it.
	/// </summary>
	public class CommandBinder : ICommandBinder, ITriggerable
	{
		readonly Dictionary<object, CommandBinding> _bindings = new Dictionary<object, CommandBinding>();
		readonly HashSet<ICommand> _retained = new HashSet<ICommand>();
		readonly Dictionary<ICommand, (CommandBinding, int)> _sequences = new Dictionary<ICommand, (CommandBinding, int)>();

		[Inject] public IInjectionBinder injectionBinder { get; set; }

		public ICommandBinding Bind(object key)
		{
			CommandBinding binding = new CommandBinding(key);
			_bindings[key] = binding;
			return binding;
		}

		public void Unbind(object key)
		{
			_bindings.Remove(key);
		}

		public bool Trigger(object key, object data)
		{
			ReactTo(key, data);
			return true;
		}

		public void ReactTo(object key, object data)
		{
			CommandBinding binding;
			if (!_bindings.TryGetValue(key, out binding))
			{
				return;
			}
			if (binding.isOneOff)
			{
				Unbind(key);
			}
			if (binding.isSequence)
			{
				Run(binding, 0, data);
				return;
			}
			foreach (Type type in binding.commands.ToArray())
			{
				Run(binding, -1, data, type);
			}
		}

		void Run(CommandBinding binding, int index, object data, Type type = null)
		{
			if (index >= binding.commands.Count)
			{
				return;
			}
			// Each command is built with Activator.CreateInstance, so it needs a public
			// parameterless constructor and is never pooled, whereas StrangeIoC gets commands
			// through its injection binder and can reuse pooled ones.
			ICommand command = (ICommand)Activator.CreateInstance(type ?? binding.commands[index]);
			((Injector)injectionBinder.injector).Inject(command, typeof(IEvent), data as IEvent);
			command.data = data;
			if (index >= 0)
			{
				_sequences[command] = (binding, index);
			}
			command.Execute();
			if (command.retain)
			{
				_retained.Add(command);
			}
			else
			{
				ReleaseCommand(command);
			}
		}

		public void ReleaseCommand(ICommand command)
		{
			if (command.retain)
			{
				return;
			}
			_retained.Remove(command);
			(CommandBinding, int) step;
			if (_sequences.Remove(command, out step) && !command.cancelled)
			{
				Run(step.Item1, step.Item2 + 1, command.data);
			}
		}

		/// <summary>Stops the sequence of a command, or every running sequence of an event.</summary>
		public void Stop(object key)
		{
			foreach (KeyValuePair<ICommand, (CommandBinding, int)> entry in new List<KeyValuePair<ICommand, (CommandBinding, int)>>(_sequences))
			{
				if (entry.Key == key || Equals(entry.Value.Item1.key, key))
				{
					_sequences.Remove(entry.Key);
				}
			}
		}
	}
}
