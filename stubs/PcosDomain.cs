// Stand-in for the runtime engine's domain, the PLC program that the engine has loaded. It does
// nothing but print one line for each call.
using System;

namespace Eclr.Pcos
{
	public static class PcosDomain
	{
		public static void Start()
		{
			Console.WriteLine("PcosDomain: Start");
		}

		public static void Stop()
		{
			Console.WriteLine("PcosDomain: Stop");
		}

		public static void Restart(ushort mode)
		{
			Console.WriteLine("PcosDomain: Restart {0}", (ProgramStartMode)mode);
		}

		public static void Abort(ushort ev)
		{
			Console.WriteLine("PcosDomain: Abort {0}", (SystemEvents)ev);
		}

		public static void PreCycle()
		{
			Console.WriteLine("PcosDomain: PreCycle");
		}

		public static void PostCycle()
		{
			Console.WriteLine("PcosDomain: PostCycle");
		}

		/// <summary>
		/// The handle of this one domain.
		/// </summary>
		public static uint GetHandle()
		{
			return 1;
		}
	}
}
