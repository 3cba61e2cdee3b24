// Stand-in for the runtime engine's environment: its microsecond clock, and whether it runs tasks
// on threads of their own. This one does not (its threads would take priorities 0 to 4 only and
// could not be aborted), so every task runs on the scheduler's stack.
using System;
using System.Diagnostics;

namespace Eclr
{
	public static class Environment
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		/// <summary>
		/// Free-running microsecond counter that wraps around at 2^32.
		/// </summary>
		public static uint GetMicroTickCount()
		{
			return (uint)(clock.Elapsed.Ticks / TimeSpan.TicksPerMicrosecond);
		}

		public static bool IsThreading()
		{
			return false;
		}
	}
}
