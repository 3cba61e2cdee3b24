// Stand-in for the runtime engine's error log: it prints one line per error.
using System;
using System.Text;

namespace Eclr.Pcos
{
	public static class ErrorLog
	{
		public static void SetError(ushort qualifier, ushort identifier, uint handle)
		{
			Console.WriteLine("ErrorLog: qualifier 0x{0:X4}, identifier {1}, handle {2}", qualifier, identifier, handle);
		}

		/// <summary>
		/// text points at length bytes, the last of them the terminating zero.
		/// </summary>
		public static unsafe void SetError(ushort qualifier, ushort identifier, uint handle, uint info, byte* text, ushort length)
		{
			Console.WriteLine("ErrorLog: qualifier 0x{0:X4}, identifier {1}, handle {2}, info 0x{3:X}, {4}",
				qualifier, identifier, handle, info, Encoding.Latin1.GetString(text, length - 1));
		}
	}
}
