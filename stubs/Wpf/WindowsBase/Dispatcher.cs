// Stand-in for WPF's dispatcher (WindowsBase), which can't be had here: Mono's WindowsBase lacks Dispatcher.Invoke(Action)
// and there is no WPF message loop. Placed beside a program (or the tests) it is loaded instead of Mono's. Each thread
// has its own dispatcher; Invoke runs the action at once on the calling thread, one action per dispatcher at a time.
using System;

namespace System.Windows.Threading
{
	/// <summary>
	/// Runs actions for the thread it belongs to.
	/// </summary>
	public sealed class Dispatcher
	{
		[ThreadStatic]
		private static Dispatcher current;

		private readonly object gate = new object();

		/// <summary>
		/// The dispatcher of the calling thread, created on first use.
		/// </summary>
		public static Dispatcher CurrentDispatcher => current ?? (current = new Dispatcher());

		/// <summary>
		/// Runs the action and returns when it has run.
		/// </summary>
		public void Invoke(Action callback)
		{
			lock (gate)
				callback();
		}
	}

	/// <summary>
	/// An object that belongs to the dispatcher of the thread that created it.
	/// </summary>
	public abstract class DispatcherObject
	{
		protected DispatcherObject()
		{
			Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public Dispatcher Dispatcher { get; }
	}
}
