// Stand-in for the maker's DG.Common.Utils.TrackedThreads: threads the program keeps track of,
// so that Shutdown() can end the ones still running when the program exits.
using System.Collections.Generic;
using System.Threading;

namespace DG.Common.Utils
{
	public class TrackedThreads
	{
		private static readonly List<TrackedThread> _threads = new List<TrackedThread>();

		public class TrackedThread
		{
			private readonly Thread _thread;

			public TrackedThread(string name, ThreadStart work)
			{
				_thread = new Thread(work) { Name = name, IsBackground = true };
				lock (_threads)
					_threads.Add(this);
			}

			public void Start()
			{
				_thread.Start();
			}

			/// <summary>Waits up to ms milliseconds for the thread; true once it has ended.</summary>
			public bool IsDead(int ms)
			{
				if (!_thread.Join(ms))
					return false;
				lock (_threads)
					_threads.Remove(this);
				return true;
			}

			internal Thread Thread { get { return _thread; } }
		}

		/// <summary>Ends every tracked thread that is still running.</summary>
		public static void Shutdown()
		{
			TrackedThread[] threads;
			lock (_threads)
			{
				threads = _threads.ToArray();
				_threads.Clear();
			}
			foreach (var tracked in threads)
			{
				if (tracked.Thread.IsAlive)
					tracked.Thread.Abort();
			}
		}
	}
}
