// Stand-in for the maker's DG.DB.DBThread: worker threads for database work, tracked for shutdown.
using System.Threading;
using DG.Common.Utils;

namespace DG.DB
{
	public static class DBThread
	{
		public static TrackedThreads.TrackedThread CreateWorkerThread(string name, ThreadStart work)
		{
			return new TrackedThreads.TrackedThread(name, work);
		}
	}
}
